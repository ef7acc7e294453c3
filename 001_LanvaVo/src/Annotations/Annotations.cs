namespace LanvaVo.Annotations
{
    public enum AssertionConditionType
    {
        /// Indicates that the marked method asserts is true.
        IS_TRUE,

        /// Indicates that the marked method asserts is false.
        IS_FALSE,

        /// Indicates that the marked method asserts is null.
        IS_NULL,

        /// Indicates that the marked method asserts is not null.
        IS_NOT_NULL
    }

    /// <summary>
    /// Member values are distinct bits so they can be combined with bitwise OR.
    /// </summary>
    [System.Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Access 1, Assign 2 and fixed constructor signature 4 combine to a value of 7.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// Only entity marked with attribute considered used.
        Access = 1,

        /// Indicates implicit assignment to a member.
        Assign = 2,

        /// Indicates implicit instantiation of a type with fixed constructor signature.
        /// That means any unused constructor parameters won't be reported as such.
        InstantiatedWithFixedConstructorSignature = 4,

        /// Indicates implicit instantiation of a type.
        InstantiatedNoFixedConstructorSignature = 8,
    }

    [System.Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default equals Itself, value 1. Members alone is 2, and WithMembers is 3.
        /// </summary>
        Default = Itself,

        /// Itself as attribute target.
        Itself = 1,

        /// <summary>
        /// Members as attribute target.
        /// </summary>
        Members = 2,

        /// <summary>
        /// Members inside type as attribute target.
        /// </summary>
        WithMembers = Itself | Members
    }

    /// <summary>
    /// None is 0. UpdatedContent is 6, so it also carries the ModifyExistingContent bit and tests
    /// true for it.
    /// </summary>
    [System.Flags]
    public enum CollectionAccessType
    {
        /// <summary>Method does not use or modify content of the collection.</summary>
        None = 0,

        /// <summary>Method only reads content of the collection but does not modify it.</summary>
        Read = 1,

        /// <summary>Method can change content of the collection but does not add new elements.</summary>
        ModifyExistingContent = 2,

        /// <summary>Method can add new elements to the collection.</summary>
        UpdatedContent = ModifyExistingContent | 4
    }

    /// <summary>
    /// Marks the method that raises PropertyChanged for the property named by its argument.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : System.Attribute
    {
    }
}
