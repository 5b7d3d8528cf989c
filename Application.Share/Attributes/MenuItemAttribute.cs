/*
 * Marks a class as a main-menu entry. MainWindow scans the loaded assemblies for it, builds a
 * group for each IsParent class and puts every other item under the group whose Header equals its
 * Title.
 */
namespace Application.Share.Attributes;

/// <summary>
/// 菜单项：IsParent的为菜单组，其他的以对话框打开TargetView
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class MenuItemAttribute : Attribute
{
    /// <summary>
    /// 所属菜单组
    /// </summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// For a group, this Header is the key that child items must match with their Title.
    /// </summary>
    public string Header { get; set; } = string.Empty;

    public string IconCode { get; set; } = string.Empty;

    /// <summary>
    /// 打开的视图（对话框名称）
    /// </summary>
    public string TargetView { get; set; } = string.Empty;

    /// <summary>
    /// 项目（客户）的功能
    /// </summary>
    public bool IsProject { get; set; }

    public bool IsParent { get; set; }
}
