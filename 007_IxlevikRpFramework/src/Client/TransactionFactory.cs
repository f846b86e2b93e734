/*
 * Keeps a registry of transaction contexts and resolves the names of remote types to the client
 * stub types. CreateOrGetTransactionContext reuses a context keyed by its connection parameters
 * and increments its reference count; otherwise it creates and initialises a new context before
 * publishing it. GetType turns a server type name into a stub type name and searches the
 * registered assemblies for it, caching both found types and misses. AddStubLibrary adds an
 * assembly and clears the miss cache, so earlier failures are looked up again.
 */
using System;
using System.Collections;
using System.Reflection;
using Ixlevik.RpFramework.Logging;
using System.IO;
using Ixlevik.RpFramework.Client.XmlMarshaller;
using Ixlevik.RpFramework.Client.Marshaller;

namespace Ixlevik.RpFramework.Client
{
	public abstract class TransactionFactory
	{
		public static TransactionFactory Factory { get { return ms_factory; } }

		public ITransactionContext CreateTransactionContext()
		{
			lock (m_contexts)
			{
				ITransactionContext ans = new TransactionContext(true);
				// Unnamed contexts are stored under a fresh GUID key, so they never match a
				// connection key.
				m_contexts[Guid.NewGuid().ToString()] = ans;
				return ans;
			}
		}

		internal void RegisterContext(TransactionContext context)
		{
			lock (m_contexts)
			{
				m_contexts[Guid.NewGuid().ToString()] = context;
			}
		}

		public ITransactionContext CreateOrGetTransactionContext(string i_host, Int32 i_port, string i_user, string i_password, string i_name, string i_application)
		{
			return CreateOrGetTransactionContext(i_host, i_port, i_user, i_password, i_name, i_application, eLogLevel.kNone, Console.Out);
		}

		public ITransactionContext CreateOrGetTransactionContext(string i_host, Int32 i_port, string i_user, string i_password, string i_name, string i_application, eLogLevel i_logLevel, TextWriter i_logWriter)
		{
			bool init = false;
			ITransactionContext ans = null;
			lock (m_createLock)
			{
				string key;
				lock (m_contexts)
				{
					// Example: host "h", port 80, user "u", password "p", name "n" and application
					// "a" give the key "h80upna".
					key = i_host + i_port.ToString() + i_user + i_password + i_name + i_application;
					ans = (ITransactionContext)m_contexts[key];
					init = ans == null;
					// The entry is added only after Init has completed, while creation is serialised,
					// so no caller can get the context before Init has finished.
					if (init)
						ans = new TransactionContext(true);
				}

				if (init)
				{
					ans.Init(i_host, i_port, i_user, i_password, i_name, i_application);
					lock (m_contexts)
					{
						m_contexts[key] = ans;
					}
				}
				else
					((TransactionContext)ans).IncRefCount();
			}

			return ans;
		}

		public ITransactionContext[] GetAllTransactionContexts()
		{
			lock (m_contexts)
			{
				ITransactionContext[] ans = new ITransactionContext[m_contexts.Count];
				m_contexts.Values.CopyTo(ans, 0);
				return ans;
			}
		}

		internal void RemoveTransactionContext(ITransactionContext context)
		{
			lock (m_contexts)
			{
				// Removes the first entry that holds this exact instance; the break is needed
				// because changing the Hashtable invalidates the enumerator.
				foreach (DictionaryEntry i in m_contexts)
					if (i.Value == context)
					{
						m_contexts.Remove(i.Key);
						break;
					}
			}
		}

		private Hashtable m_contexts = new Hashtable();
		private readonly object m_createLock = new object();

		protected static TransactionFactory ms_factory = null;
		private static Hashtable ms_registeredAssemblies = Hashtable.Synchronized(new Hashtable());
		private const string kSubsSuffix = "stubs";
		private static readonly Hashtable ms_types = Hashtable.Synchronized(new Hashtable());
		private static readonly Hashtable ms_failedTypes = Hashtable.Synchronized(new Hashtable());

		protected TransactionFactory()
		{ }

		static TransactionFactory()
		{
			// The framework's own assembly is always searched for stub types.
			System.Reflection.Assembly rpFramework = typeof(TransactionFactory).GetTypeInfo().Assembly;
			ms_registeredAssemblies[rpFramework] = rpFramework;
			new DefaultTransactionFactory();
		}

		public void AddStubLibrary(Assembly i_assembly)
		{
			ms_registeredAssemblies[i_assembly] = i_assembly;
			ms_failedTypes.Clear();
		}

		public string GetTypeName(Type i_type)
		{
			// Cuts the last five characters, the length of "stubs", off the namespace:
			// "A.B.stubs.Foo" yields "A.B." plus "Foo", giving "A.B.Foo".
			string ns = i_type.Namespace.Remove(i_type.Namespace.Length - kSubsSuffix.Length, kSubsSuffix.Length);
			string name = i_type.FullName.Substring(i_type.Namespace.Length+1);

			return ns + name;
		}
		public Type GetType(string i_type, bool i_throw)
		{
			// The name "file" maps straight to RemoteFile without any lookup.
			if (i_type == "file")
				return typeof(RemoteFile);

			Type ans = ms_types[i_type] as Type;
			if (ans == null)
			{
				// A name cached as failed skips the assembly search entirely until AddStubLibrary
				// clears the cache.
				string name = ms_failedTypes[i_type] as string;
				if (name == null)
				{
					// Example: "X.Y.FooSkeleton+Bar" becomes "X.Y.Foo+Bar", and ".stubs" is
					// inserted before its last dot to give "X.Y.stubs.Foo+Bar".
					name = i_type.Replace("Skeleton+", "+");
					int p = name.LastIndexOf('.');
					if (p >= 0 && name.IndexOf(".stubs.") == -1)
						name = name.Insert(p, ".stubs");
					lock (ms_registeredAssemblies.SyncRoot)
					{
						foreach (Assembly generationsAssemblie in ms_registeredAssemblies.Keys)
						{
							Type type = generationsAssemblie.GetType(name);
							if (type != null)
							{
								ms_types[i_type] = ans = type;
								break;
							}
						}
					}
					if (ans == null)
						ms_failedTypes[i_type] = name;
				}
				// The error reports the stub name that was tried, not the name that was requested.
				if (ans == null && i_throw)
					throw new ClientException("Unregistered client type : " + name);
			}
			return ans;
		}

		public Type GetType(string i_type)
		{
			return GetType(i_type, true);
		}
	}
}
