namespace CmdLine
{
    /// <summary>
    /// Exposes the protected indexers as public. Lookups by name or by enum are by text and ignore
    /// case.
    /// </summary>
    public class Arguments<BASET> : PrivArguments<BASET>
    {
        // Call parent structure with string[] args and get Args
        public Arguments(string[] args) : base(args)
        {
        }


        // Retrieve a parameter value if it exists (overriding C# indexer property)
        new public string this[string name]
        {
            get
            {
                return base[name];
            }
        }

        new public string this[BASET inParam]
        {
            get
            {
                return (this[inParam.ToString()]); // enum stringified
            }
        }


        new public string this[int index]
        {
            get
            {
                return base[index];
            }
        }
    }
}
