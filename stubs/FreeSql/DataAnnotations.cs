// Stand-in for FreeSql's mapping attributes; FreeSql itself is not served by the package registry here.

using System;

namespace FreeSql.DataAnnotations;

[AttributeUsage(AttributeTargets.Class)]
public class TableAttribute : Attribute
{
    public string Name { get; set; }
}

[AttributeUsage(AttributeTargets.Property)]
public class ColumnAttribute : Attribute
{
    public string Name { get; set; }

    public bool IsIdentity { get; set; }

    public bool IsPrimary { get; set; }

    public int StringLength { get; set; }
}
