/*
 * Gives a property a display name, through DescriptionAttribute, and an Index that fixes its
 * column order.
 */
using System.ComponentModel;

namespace Application.Share.Attributes;

/// <summary>
/// 虚拟号记录的列：名称（井口名称）和顺序
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class VirDescriptionAttribute : DescriptionAttribute
{
    public VirDescriptionAttribute(string description, int index) : base(description)
    {
        Index = index;
    }

    public int Index { get; }
}
