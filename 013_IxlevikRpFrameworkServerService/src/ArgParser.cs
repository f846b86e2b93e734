/*
 * Declares command-line options and fills them from the program's arguments. Each Argument
 * registers itself in a shared static table when it is constructed, so every option must exist
 * before Parse runs. Parse looks up each switch, marks it as specified and stores a value
 * converted to the option's type. PrintOptions lists the same table.
 */
namespace Ixlevik.RpFramework.Server.Service
{
    using System;
    using System.Collections;

    public class Argument
    {
        public readonly string Key;
        public readonly string Description;
        public readonly Type Type;
        public readonly object Default;

        /// <summary>
        /// Starts as Default and keeps that value when the switch never appears on the command
        /// line.
        /// </summary>
        private object m_value;
        /// <summary>
        /// Set only by Parse, so callers can tell an explicit switch from the default; bool
        /// switches depend on it because their default is null.
        /// </summary>
        private bool m_specified;

        public Argument(string i_key, string i_description, Type i_type, object i_default)
        {
            Key = i_key;
            Description = i_description;
            Type = i_type;
            Default = i_default;

            m_value = i_default;

            // Registration happens here, so a later Argument with the same key replaces this one
            // in the table.
            ArgParser.Add(this);
        }
        public object Value { get { return m_value; } }
        public bool Specified { get { return m_specified; } }

        internal void __setValue(object i_value)
        {
            // Converts to the declared Type, so "-level 3" stores the int 3. Text that cannot
            // convert, such as "-level abc", throws, and the exception leaves Parse.
            m_value = Convert.ChangeType(i_value, Type);
        }

        internal void __setSpecified()
        {
            m_specified = true;
        }
    } // Argument

    public class ArgParser
    {
        public static void Add(Argument i_arg)
        {
            ms_args[i_arg.Key] = i_arg;
        }

        public static void  Parse(string[] i_args)
        {
 	        for (int i = 0; i < i_args.Length; i++)
	        {
                string arg = i_args[i];

                // Either prefix is accepted. A bare token that was not taken as the value of the
                // previous switch is an error.
                if (!arg.StartsWith("-") && !arg.StartsWith("/"))
                {
                    throw new ArgumentException(string.Format("Unexpected value: {0}", arg));
                }

                // Only one prefix character is removed, so "--debug" looks up the key "-debug" and
                // fails as unknown. Keys match case-sensitively.
                string key = arg.Substring(1);

                // The Hashtable indexer yields null for a missing key, and the next check turns
                // that into an error.
                Argument argument = ms_args[key] as Argument;

                if (argument == null)
                {
                    throw new ArgumentException(string.Format("Unknown argument: {0}", arg));
                }

                argument.__setSpecified();

                // Bool switches take no value. Any other type consumes the following token, even
                // one that starts with - or /. A repeated switch keeps its last value.
                if (argument.Type == typeof(bool))
                {
                    argument.__setValue(true);
                }
                else
                {
                    i++;

                    if (i >= i_args.Length)
                    {
                        throw new ArgumentException(string.Format("Expecting value for : {0}", arg));
                    }

                    argument.__setValue(i_args[i]); 
                }
            }            
        }

        public static void PrintOptions()
        {
            // Hashtable enumeration does not follow registration order, so the options may print
            // in any order.
            foreach (Argument arg in ms_args.Values)
            {
                if (arg.Default == null)
                {
                    Console.WriteLine(" -{0,-10} {1}", arg.Key, arg.Description);
                }
                else
                {
                    Console.WriteLine(" -{0,-10} {1}, default={2}", arg.Key, arg.Description, arg.Default);
                }
                
            }
        }

        /// <summary>
        /// One table keyed by Argument.Key, shared by every Argument and by all of ArgParser's
        /// static methods.
        /// </summary>
        private static Hashtable ms_args = new Hashtable();

        private ArgParser()
        {

        }
    } // ArgParser

} // namespace
