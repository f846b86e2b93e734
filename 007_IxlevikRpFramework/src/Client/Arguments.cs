namespace Ixlevik.RpFramework.Client
{
	/// <summary>
	/// Wraps arguments in a typed list
	/// </summary>
	public class Arguments<TArg0>
    {
        /// <summary>
        /// Plain typed holder with no checks; an unset property keeps the default of its type.
        /// </summary>
        public TArg0 Argument_0 { get; set; }
    }

	/// <summary>
	/// Each arity is a separate class because C# has no variadic generics; Argument_n maps to
	/// position n.
	/// </summary>
	public class Arguments<TArg0, TArg1>
	{
        public TArg0 Argument_0 { get; set; }
        public TArg1 Argument_1 { get; set; }
    }

	/// <summary>
	/// Wraps arguments in a typed list
	/// </summary>
	public class Arguments<TArg0, TArg1, TArg2>
	{
        /// <summary>
        /// Positions are zero-based and follow the order the arguments were added to the request.
        /// </summary>
        public TArg0 Argument_0 { get; set; }
        public TArg1 Argument_1 { get; set; }
        public TArg2 Argument_2 { get; set; }
    }

	/// <summary>
	/// Wraps arguments in a typed list
	/// </summary>
	public class Arguments<TArg0, TArg1, TArg2, TArg3>
	{
        public TArg0 Argument_0 { get; set; }
        public TArg1 Argument_1 { get; set; }
        public TArg2 Argument_2 { get; set; }
        public TArg3 Argument_3 { get; set; }
    }

	/// <summary>
	/// Wraps arguments in a typed list
	/// </summary>
	public class Arguments<TArg0, TArg1, TArg2, TArg3, TArg4>
	{
        public TArg0 Argument_0 { get; set; }
        public TArg1 Argument_1 { get; set; }
        public TArg2 Argument_2 { get; set; }
        public TArg3 Argument_3 { get; set; }
        public TArg4 Argument_4 { get; set; }
    }

    /// <summary>
    /// Wraps arguments in a typed list
    /// </summary>
    public class Arguments<TArg0, TArg1, TArg2, TArg3, TArg4, TArg5>
    {
	    public TArg0 Argument_0 { get; set; }
	    public TArg1 Argument_1 { get; set; }
	    public TArg2 Argument_2 { get; set; }
	    public TArg3 Argument_3 { get; set; }
	    public TArg4 Argument_4 { get; set; }
	    public TArg5 Argument_5 { get; set; }
    }

    /// <summary>
    /// Wraps arguments in a typed list
    /// </summary>
    public class Arguments<TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6>
    {
	    public TArg0 Argument_0 { get; set; }
	    public TArg1 Argument_1 { get; set; }
	    public TArg2 Argument_2 { get; set; }
	    public TArg3 Argument_3 { get; set; }
	    public TArg4 Argument_4 { get; set; }
	    public TArg5 Argument_5 { get; set; }
	    public TArg6 Argument_6 { get; set; }
    }

    /// <summary>
    /// Wraps arguments in a typed list
    /// </summary>
    public class Arguments<TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7>
    {
	    public TArg0 Argument_0 { get; set; }
	    public TArg1 Argument_1 { get; set; }
	    public TArg2 Argument_2 { get; set; }
	    public TArg3 Argument_3 { get; set; }
	    public TArg4 Argument_4 { get; set; }
	    public TArg5 Argument_5 { get; set; }
	    public TArg6 Argument_6 { get; set; }
	    public TArg7 Argument_7 { get; set; }
    }

    /// <summary>
    /// Wraps arguments in a typed list
    /// </summary>
    public class Arguments<TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8>
    {
	    public TArg0 Argument_0 { get; set; }
	    public TArg1 Argument_1 { get; set; }
	    public TArg2 Argument_2 { get; set; }
	    public TArg3 Argument_3 { get; set; }
	    public TArg4 Argument_4 { get; set; }
	    public TArg5 Argument_5 { get; set; }
	    public TArg6 Argument_6 { get; set; }
	    public TArg7 Argument_7 { get; set; }
	    public TArg8 Argument_8 { get; set; }
    }

    /// <summary>
    /// Wraps arguments in a typed list
    /// </summary>
    public class Arguments<TArg0, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TArg9>
    {
	    /// <summary>
	    /// Ten is the largest arity defined; a call with more arguments cannot be wrapped by these
	    /// classes.
	    /// </summary>
	    public TArg0 Argument_0 { get; set; }
	    public TArg1 Argument_1 { get; set; }
	    public TArg2 Argument_2 { get; set; }
	    public TArg3 Argument_3 { get; set; }
	    public TArg4 Argument_4 { get; set; }
	    public TArg5 Argument_5 { get; set; }
	    public TArg6 Argument_6 { get; set; }
	    public TArg7 Argument_7 { get; set; }
	    public TArg8 Argument_8 { get; set; }
	    public TArg9 Argument_9 { get; set; }
    }
}
