/*
 * Converts values between server objects and their in-process client form. ToClient registers
 * server objects with the channel and swaps them for their object ids, swaps transfer contexts for
 * their numeric ids and clones UDT lists. ToServer goes the other way, led by the target type: ids
 * become broker objects, lists are refilled element by element, and other objects are rebuilt
 * property by property through recursion, reusing the old value when one is given.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;

namespace Ixlevik.RpFramework.Server.Core
{
	internal class InMemoryConvert
	{
		private InMemoryConvert() {}
		/// <summary>
		/// Values of any other type are returned unchanged.
		/// </summary>
		internal static object ToClient(XPChannel i_channel, object i_object)
		{
            object res = i_object;
            if (i_object is ServerObjectBase)
            {
                ServerObjectBase xp = (ServerObjectBase)(i_object);
                i_channel.RegisterObject(xp);
                res = xp.objectId;
            }
            else if (i_object is FileTransferContext)
            {
                res = ((FileTransferContext)i_object).id;
            }
            else if (i_object is IUdtList)
            {
                IUdtList l = (IUdtList)(i_object);
                // The clone is what is returned, but the objects registered with the channel are
                // taken from the original list l.
                res = (IUdtList)l.Clone();
                // register all the returned ServerObjectBase derived objects 
                if (typeof(ServerObjectBase).IsAssignableFrom(l.ElementType))
                {
                    foreach (ServerObjectBase x in l)
                    {
                        i_channel.RegisterObject(x);
                    }
                }
            }
			return res;
		}

        public static object ToServer(Type i_srvType, object i_data, Object i_oldData)
		{
			object res = i_data;
            // Values of these types are taken as already being in server form and are returned as
            // they are.
            if (i_srvType.IsPrimitive || i_srvType.IsArray || typeof(String) == i_srvType ||
                typeof(Guid) == i_srvType || typeof(MultiValue.MVValueSequence).IsAssignableFrom(i_srvType))
				{
				res = i_data;
			}
            else if (typeof(Enum).IsAssignableFrom(i_srvType))
            {
                // Enum.ToObject turns an underlying number into the enum; for example, 2 becomes
                // the member whose value is 2.
                res = Enum.ToObject(i_srvType, i_data);
            }
			else if (i_srvType.IsInterface || typeof(ServerObjectBase).IsAssignableFrom(i_srvType))
			{
				if (i_data is Guid)
					res = ServerObjectBroker.GetObject((Guid)i_data);
                else if (i_data == null)
                    res = null;
                else
                {
                    // A client proxy object is resolved through a public _ObjectId property read
                    // by reflection; a type without that property fails the assertion.
                    Type tp = i_data.GetType();
                    PropertyInfo pi = tp.GetProperty("_ObjectId");
                    Assert.Verify(pi != null);
                    Guid g = (Guid)pi.GetValue(i_data, null);
                    res = ServerObjectBroker.GetObject(g);
                }
			}
			else if (typeof(FileTransferContext).IsAssignableFrom(i_srvType))
			{
				// i_data must be a boxed long, because unboxing a boxed int to long throws.
				res = FileTransferContext.FindContext((long)i_data);
			}
			else if (typeof(IList).IsAssignableFrom(i_srvType))
			{
				// The existing list is cleared and refilled so the server keeps the same list
				// instance; a new list is created only when there is no old value.
				IList l = (IList)i_oldData;
                if (l == null)
                    l = (IList)Activator.CreateInstance(i_srvType);
				IList newList = (IList)i_data;
				// The element type is read from the type of the list's indexer, so a list whose
				// indexer returns double converts each element to double.
				PropertyInfo pi = i_srvType.GetProperty("Item");
				Type elemType = pi.PropertyType;
				l.Clear();
					foreach (object d in newList)
					{
                        object d2 = ToServer(elemType, d, null);
						l.Add(d2);
					}
				res = l;
			}
			else
        	{
				if (i_data == null)
					return null;
				Type i_clientType = i_data.GetType();
				PropertyInfo[] propList = i_clientType.GetProperties(BindingFlags.Instance | BindingFlags.Public);

                // The server type is looked up by the client type's full name, and it replaces the
                // i_srvType that was passed in.
                i_srvType = PackageManager.GetType(i_clientType.FullName, true);

                res = i_oldData;
                if (res == null)
                    res = Activator.CreateInstance(i_srvType);
                foreach (PropertyInfo p in propList)
				{
				    PropertyInfo pi = i_srvType.GetProperty(p.Name);
					if (pi != null)
					{
                        object d = p.GetValue(i_data, null);
                        object oldValue = pi.GetValue(res, null);
                        object d2 = ToServer(pi.PropertyType, d, oldValue);
                        // A failed set is logged and skipped so that one bad property does not
                        // stop the rest; read-only properties are skipped without a log entry.
                        try
                        {
                            if (pi.CanWrite)
                                pi.SetValue(res, d2, null);
                        }
                        catch (Exception e)
                        {
                            Log.Error(e);
                        }
                    }
				}
			}
			return res;
		}
	}
}
