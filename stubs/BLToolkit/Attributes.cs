// Stand-in for BLToolkit (stubs/BLToolkit): the mapping and validation attributes the entity classes carry.
using System;

namespace BLToolkit.DataAccess
{
    /// <summary>Names the table an entity class maps to; without it the class name is used.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false)]
    public class TableNameAttribute : Attribute
    {
        public TableNameAttribute() { }

        public TableNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }

    /// <summary>Marks a key column; order ranks the columns of a composite key.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class PrimaryKeyAttribute : Attribute
    {
        public PrimaryKeyAttribute() { }

        public PrimaryKeyAttribute(int order)
        {
            Order = order;
        }

        public int Order { get; }
    }

    /// <summary>Marks a column whose value the database assigns on insert.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IdentityAttribute : Attribute
    {
    }
}

namespace BLToolkit.Validation
{
    /// <summary>Marks a member that must hold a value.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RequiredAttribute : Attribute
    {
    }
}
