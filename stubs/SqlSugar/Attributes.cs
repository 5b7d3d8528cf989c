// Stand-in for SqlSugar's entity attributes: table name, column options (key, identity) and one-to-many
// navigations named by the child's foreign key.
namespace SqlSugar;

[AttributeUsage(AttributeTargets.Class)]
public class SugarTable : Attribute
{
    public SugarTable(string tableName)
    {
        TableName = tableName;
    }

    public string TableName { get; }
}

[AttributeUsage(AttributeTargets.Property)]
public class SugarColumn : Attribute
{
    public bool IsPrimaryKey { get; set; }

    public bool IsIdentity { get; set; }
}

public enum NavigateType
{
    OneToMany
}

[AttributeUsage(AttributeTargets.Property)]
public class Navigate : Attribute
{
    public Navigate(NavigateType navigatType, string name)
    {
        NavigatType = navigatType;
        Name = name;
    }

    public NavigateType NavigatType { get; }

    /// <summary>The child's property that holds the parent's key.</summary>
    public string Name { get; }
}
