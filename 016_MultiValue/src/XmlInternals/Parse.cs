/*
 * Turns XML multi-value definitions and single value strings into MVValueSequence and MVValue
 * objects. A StreamingNode wraps one MVXmlReader and is walked with foreach; the parent and every
 * child it yields are the same object, so all parsers move one shared reader position and must
 * read a node's tag and attributes before its text. ParseMultiValue reads a format and length
 * config from the root and hands the first child to Parser.ParseInnerMultiValue, which dispatches
 * on the tag to the nested parser classes, several of which recurse back through it or through
 * ParseMultiValue. Value text is converted by Parser.ParseValue for a given format and bit length,
 * which GetFormatAndLength can also guess from the text alone. Configs are interned in one static
 * table shared by all callers.
 */
using System;
using System.Collections;

namespace MultiValue.XmlInternals
{
	public static class Parse
	{
		/// <summary>
		/// Interns MVConfig objects: each config is both key and value, so looking up an equal new
		/// config returns the stored instance. Inserts stop once Count exceeds 100; lookups run
		/// outside the lock and only inserts take it.
		/// </summary>
		static Hashtable	m_cfgCache = new Hashtable();

		/// <summary>
		/// Forward-only cursor shaped for foreach: GetEnumerator returns this object, Current
		/// returns it again, and Dispose, which foreach runs even after a break or return, closes
		/// the child level. The mode field enforces call order: tag and attributes need kElement,
		/// text needs kElement or kText, and MoveNext or GetEnumerator throw once MoveNext has
		/// returned false, until Dispose resets the mode.
		/// </summary>
		class StreamingNode : IDisposable
		{
			MVXmlReader		m_xr;

			/// <summary>
			/// kText follows a text read, kStartingChildren lasts from GetEnumerator to the first
			/// MoveNext, and kFinishingChildren follows a MoveNext that found no further child.
			/// </summary>
			enum CurrentMode { kElement, kText, kStartingChildren, kFinishingChildren, };

			CurrentMode		mode;

			public StreamingNode(MVXmlReader xr)
			{
				m_xr = xr;
				this.mode = CurrentMode.kElement;
			}

			public string GetTagName()
			{
				if (mode != CurrentMode.kElement)
					throw new Exception("misuse of StreamingNode");

				return m_xr.GetTagName();
			}
			public string GetAttribute(string name)
			{
				if (mode != CurrentMode.kElement)
					throw new Exception("misuse of StreamingNode");

				return m_xr.GetAttribute(name);
			}
			public Hashtable GetAttributes()
			{
				if (mode != CurrentMode.kElement)
					throw new Exception("misuse of StreamingNode");
				return m_xr.GetAttributes();
			}
			public string GetText()
			{
				if (mode != CurrentMode.kElement && mode != CurrentMode.kText)
					throw new Exception("misuse of StreamingNode");

				// After this, GetTagName and GetAttribute on the node throw until MoveNext or
				// Dispose resets the mode, so callers read attributes first.
				mode = CurrentMode.kText;
				return m_xr.GetText();
			}
			public StreamingNode GetEnumerator()
			{
				if (mode == CurrentMode.kFinishingChildren)
					throw new Exception("misuse of StreamingNode");

				mode = CurrentMode.kStartingChildren;
				m_xr.ChildrenStart();
				return this;
			}
			public StreamingNode Current
			{
				get {
					if (mode != CurrentMode.kElement)
						throw new Exception("misuse of StreamingNode");

					return this;
				}
			}
			public bool MoveNext()
			{
				if (mode == CurrentMode.kFinishingChildren)
					throw new Exception("misuse of StreamingNode");

				// A successful step leaves the reader on the next child element, which the loop
				// body sees as Current, that is, this same object.
				bool rc = m_xr.ChildrenNext();
				if (rc)
					mode = CurrentMode.kElement;
				else
					mode = CurrentMode.kFinishingChildren;
				return rc;
			}

			public void Dispose()
			{
				// Restoring kElement lets the caller query or enumerate the node again once its
				// child level is closed.
				mode = CurrentMode.kElement;
				m_xr.ChildrenEnd();
			}
		}

		/// <summary>
		/// Entry for the older format: the root tag picks sequence or list parsing, and id is
		/// handed to the built sequences; any other tag gives null.
		/// </summary>
		public static MVValueSequence ParseLegacyMultiValue(MVXmlReader xr, string id)
		{
			StreamingNode n = new StreamingNode(xr);
			if (n.GetTagName() == "sequence")
				return ParseLegacySequence(n, id);
			if (n.GetTagName() == "list")
				return ParseLegacyList(n, id);
			return null;
		}

		/// <summary>
		/// leadingZeros is 0 when the attribute is absent; int.Parse throws on non-numeric text.
		/// </summary>
		static MVValueFormatOptions ParseMVValueFormatOptions( StreamingNode n )
		{
			if( n.GetTagName() != "valueFormatOptions" )
				return null;

			int leadingZeroes = 0;

			string attr = n.GetAttribute("leadingZeros");
			if(attr != null )
			{
				leadingZeroes = int.Parse(attr);
			}

			MVValueFormatOptions valueOptions = new MVValueFormatOptions(leadingZeroes);

			return valueOptions;
		}
		/// <summary>
		/// The reader must sit on a multiValue element for a non-null result.
		/// </summary>
		public static MVValueSequence ParseMultiValue(MVXmlReader xr)
		{
			StreamingNode n = new StreamingNode(xr);
			return ParseMultiValue(n);
		}

		/// <summary>
		/// The root's format and length attributes become the config for the whole tree. Only the
		/// first child is parsed; the break still runs the loop's Dispose, so the child level is
		/// closed, and a root with no child gives null.
		/// </summary>
		static MVValueSequence ParseMultiValue(StreamingNode n)
		{
			if (n.GetTagName() != "multiValue")
				return null;

			MVConfig cfg = Parser.ParseConfig(n);

			MVValueSequence rc = null;

			foreach (StreamingNode c in n) {
				rc = Parser.ParseInnerMultiValue (c, cfg);
				break;
			}

			return rc;
		}

		/// <summary>
		/// Returns the cached instance equal to the new (format, length) config, or caches the new
		/// one while the table holds 100 or fewer entries; beyond that each call returns a fresh
		/// uncached config.
		/// </summary>
		static MVConfig CreateMVConfig(MVValueFormat format, int length)
		{
			MVConfig cfg = new MVConfig(format, length);
			if (m_cfgCache.Contains(cfg))
				return (MVConfig)m_cfgCache[cfg];
			
			if( m_cfgCache.Count > 100)
				return cfg;

			lock (m_cfgCache)
			{
				//m_cfgCache disallows duplicate keys
				m_cfgCache[cfg] = cfg;
			}
			return cfg;
		}

		/// <summary>
		/// Guesses format and bit length from the text by testing separators in a fixed order:
		/// dots, then a double colon, then single colons, then an x prefix, then plain digits. The
		/// first rule that matches wins, so "1.5" becomes a float before any digit test. value must
		/// be non-null.
		/// </summary>
		static MVConfig GetFormatAndLength(string value)
		{
			string[] splits = value.Split(new char[]{'.'});

			if (splits.Length == 4) {
				// By checking for : we can allow for IPv6 in IPv4 format
				if (value.IndexOf(':') == -1)
					return CreateMVConfig(MVValueFormat.kIPv4, 32);
				else
					return CreateMVConfig(MVValueFormat.kIPv6, 128);
			} else if( splits.Length == 3 ) {
				// Three dot parts, e.g. "01.02.03", are read as an FCID of 24 bits; two parts,
				// e.g. "1.5", as a 32-bit float.
				return CreateMVConfig(MVValueFormat.kFCID, 24);
			} else if( splits.Length == 2 ) {
				return CreateMVConfig(MVValueFormat.kFloat, 32);
			}

			// Technically, we should check for 7 colons as well (leading ':', but the tools ignore that. The runtime will handle it).
			int doubleColon = value.IndexOf("::");
			if (doubleColon != -1)
				return CreateMVConfig(MVValueFormat.kIPv6, 128);

			// Colon counts: 6 parts are a MAC, 8 parts are IPv6 or colon-separated hex bytes, 2
			// parts an ATM pair, 12 parts two MACs.
			splits = value.Split(new char[] { ':' });
			if( splits.Length == 6 ) {
				return CreateMVConfig(MVValueFormat.kMAC, 48);
			} else if( splits.Length == 8 ) {
				// check for IPv6
				bool isIPv6 = false;
				// Eight groups of exactly two characters, e.g. "00:11:22:33:44:55:66:77", give
				// 64-bit colon hex; one group of any other width, e.g. "fe80:0:0:0:0:0:0:1", makes
				// it IPv6.
				for (int i = 0; i < splits.Length; i++) {
					if (splits[i].Length != 2) {
						isIPv6 = true;
						break;
					}
				}
				if (isIPv6)
					return CreateMVConfig(MVValueFormat.kIPv6, 128);
				return CreateMVConfig(MVValueFormat.kHex8WithColons, 64);
			} else if( splits.Length == 2 ) {
				return CreateMVConfig(MVValueFormat.kATM, 32);
			} else if( splits.Length == 12 ) {
				return CreateMVConfig(MVValueFormat.kMACMAC, 96);
			}

			// Splitting on x or X finds a prefix such as "0x"; only the part after it is checked,
			// and an empty remainder counts as hex because IsHexDigits accepts an empty string.
			splits = value.Split(new char[]{'x', 'X'});

			if( splits.Length == 2 && Parser.IsHexDigits(splits[1]) ) {
				int length;
				// Lengths round up to 32, 64 or 128 bits, then take 4 bits per digit:
				// "0x1234567890" has 10 digits and gets 64, while 40 digits get 160.
				if( splits[1].Length <= 8 ) {
					length = 32;
				} else if( splits[1].Length <= 16 ) {
					length = 64;
				} else if( splits[1].Length <= 32 ) {
					length = 128;
				} else {
					length = splits[1].Length * 4;
				}
				return CreateMVConfig(MVValueFormat.kHex, length);
			} else if (splits.Length == 2) {
				// A prefixed value that is not pure hex is retried without spaces, then without
				// colons, with the same rounding: "0x12 34 56" becomes 6 digits, 32 bits,
				// kHex8WithSpaces.
				string tmpHex = splits[1].Replace(" ", "");
				if (Parser.IsHexDigits(tmpHex)) {
					int length;
					if (tmpHex.Length <= 8) {
						length = 32;
					} else if (tmpHex.Length <= 16) {
						length = 64;
					} else if (tmpHex.Length <= 32) {
						length = 128;
					} else {
						length = tmpHex.Length * 4;
					}
					return CreateMVConfig(MVValueFormat.kHex8WithSpaces, length);
				}

				tmpHex = splits[1].Replace(":", "");
				if (Parser.IsHexDigits (tmpHex)) {
					int length;
					if (tmpHex.Length <= 8) {
						length = 32;
					} else if (tmpHex.Length <= 16) {
						length = 64;
					} else if (tmpHex.Length <= 32) {
						length = 128;
					} else {
						length = tmpHex.Length * 4;
					}
					return CreateMVConfig(MVValueFormat.kHex8WithColons, length);
				}
			}

			// Empty text also ends here as kDecimal, since IsDigits accepts an empty string;
			// anything left over is kUnknown with 32 bits.
			if (Parser.IsDigits(value))
				return CreateMVConfig(MVValueFormat.kDecimal, 32);
			
			return CreateMVConfig(MVValueFormat.kUnknown, 32);
		}

		/// <summary>
		/// Fixed for most formats, measured from the text for the decimal and hex ones, and -1 for
		/// kDebug or any format not handled below.
		/// </summary>
		static int GetLength(string val, MVValueFormat format)
		{
			switch (format)
			{
				case MVValueFormat.kIPv4:
					return 32;
				case MVValueFormat.kIPv6:
					return 128;
				case MVValueFormat.kMAC:
					return 48;
				case MVValueFormat.kMACVLAN:
					return 70;
				case MVValueFormat.kATM:
					return 32;
				case MVValueFormat.kMACSiteId:
					return 32+48;
				case MVValueFormat.kMACVLANSiteId:
					return 102;
				case MVValueFormat.kFCID:
					return 24;
				case MVValueFormat.kBool:
					return 32;
				case MVValueFormat.kString:
					return 256;
				case MVValueFormat.kFloat:
				case MVValueFormat.kFloatEng:
					return 32;
				case MVValueFormat.kMACMAC:
					return 48+48;
				case MVValueFormat.kUnknown:
					return 32;
				case MVValueFormat.kDebug:
					return -1;
				case MVValueFormat.kDecimalSigned8:
					return 8;
			}

			// Decimal text gets 32 bits up to uint.MaxValue and 64 up to ulong.MaxValue; text that
			// TryParse rejects, such as negative, larger or non-digit text, gets 128.
			// kDecimalFixed2 drops its dots first, so "12.34" is measured as 1234 and gets 32.
			if (format == MVValueFormat.kDecimal || format == MVValueFormat.kDecimalFixed2) {
				if (format == MVValueFormat.kDecimalFixed2) {
					val = val.Replace (".", "");
				}

				ulong temp;
				if ( ulong.TryParse(val, out temp) ) {
					if (temp > uint.MaxValue)
						return 64;
					else
						return 32;
				}
				return 128;
			} else if (format == MVValueFormat.kHex || format == MVValueFormat.kVarLenHex) {
				// With a 0x prefix the digit count is rounded up to whole bytes: "0x123" has
				// length 5, (5 - 1) / 2 = 2 bytes, 16 bits. Without it, "1234" gives 4 / 2 = 2
				// bytes, 16 bits.
				if (val.Length > 2 && val [0] == '0') {
					if (val [1] == 'x' || val [1] == 'X') {
						return (val.Length - 1) / 2 * 8;
					}
				}
				return val.Length / 2 * 8;
			} else if (format == MVValueFormat.kHex8WithSpaces || format == MVValueFormat.kHex8WithColons) {
				// Each byte takes two digits plus a separator, except the last: "12 34 56" has
				// length 8, (8 + 1) / 3 = 3 bytes, 24 bits.
				if (val.Length > 2 && val [0] == '0') {
					if (val [1] == 'x' || val [1] == 'X') {
						return (val.Length - 1) / 3 * 8;
					}
				}
				return (val.Length + 1) / 3 * 8;
			}
			return -1;
		}

		/// <summary>
		/// Children are told apart by their name attribute, which must be read before their text.
		/// startValue has to come before stepValue, because stepValue reuses the config detected
		/// from the start value's text. An unknown name returns null at once.
		/// </summary>
		static MVValueSequence ParseLegacySequence(StreamingNode n, string id)
		{
			MVValue					startValue = null;
			MVValue					stepValue = null;

			uint					countBetweenSteps = 1;
			uint					stepCount = 1;
			ulong					totalCount = 1;

			MVConfig				cfg = null;

			foreach (StreamingNode child in n)
			{
				switch (child.GetAttribute("name"))
				{
					case "startValue":
						{
							// Format and length are detected from the start value's text, and the
							// same text is then parsed with them.
							cfg = GetFormatAndLength(child.GetText());
							startValue = Parser.ParseValue(child, cfg.format, cfg.length);
							break;
						}
					case "stepValue":
						{
							stepValue = Parser.ParseValue(child, cfg.format, cfg.length);
							break;
						}
					case "countBetweenSteps":
						{
							countBetweenSteps = Parser.ParseInteger(child);
							break;
						}
					case "stepCount":
						{
							stepCount = Parser.ParseInteger(child);
							break;
						}
					case "totalCount":
						{
							totalCount = Parser.ParseLongInteger(child);
							break;
						}
					default:
						{
							return null;
						}
				}
			}

			// With the defaults of 1 this is a plain counter; it is wrapped in a meshed sequence
			// unless countBetweenSteps is 1 and totalCount equals stepCount, so stepCount 5 with
			// totalCount 10 gets wrapped.
			MVCounter d = new MVCounter(startValue, stepValue, stepCount, true, id, cfg);
			if (countBetweenSteps == 1 && totalCount == stepCount)
			{
				return d;
			}
			else 
			{
				return new MVMeshedSequence(d, countBetweenSteps, totalCount);
			}
		}

		/// <summary>
		/// The first value child fixes the format for every later value in the list. If both value
		/// and sequence children occur, the values win and the sequences are dropped; with neither,
		/// the list is empty.
		/// </summary>
		static MVValueSequence ParseLegacyList(StreamingNode n, string id)
		{
			MVConfig			cfg = null;
			MVArrayBuilder		arr = null;
			MVListBuilder		list = null;

			foreach (StreamingNode child in n)
			{
				if (child.GetTagName() == "value")
				{
					if (arr == null)
					{
						// n and child are the same StreamingNode, so this reads the current value
						// child's text; the ParseValue call below calls GetText on it again, which
						// kText mode allows.
						cfg = GetFormatAndLength(n.GetText());
						arr = new MVArrayBuilder(id, cfg);
					}
					arr.Add(Parser.ParseValue(child, cfg.format, cfg.length));
				}
				else if (child.GetTagName() == "sequence")
				{
					if (list == null)
						list = new MVListBuilder();
					list.Add(ParseLegacySequence(child, id));
				}
			}

			return arr != null ? arr.Get() : (list ?? new MVListBuilder()).Get();
		}

		/// <summary>
		/// Detects format and length from the text, using the shared config cache, then parses it.
		/// </summary>
		public static MVValue ParseValue(string val)
		{
			MVConfig cfg = GetFormatAndLength(val);
			return Parser.ParseValue(val, cfg.format, cfg.length);
		}

		/// <summary>
		/// The length comes from GetLength, which gives -1 for formats it does not handle.
		/// </summary>
		public static MVValue ParseValue(string val, MVValueFormat format)
		{
			int length = GetLength(val, format);
			return Parser.ParseValue(val, format, length);
		}

		public static MVValue ParseValue(string val, MVValueFormat format, int length)
		{
			return Parser.ParseValue(val, format, length);
		}

		/// <summary>
		/// The returned config can be a cached instance that other callers also hold.
		/// </summary>
		public static MVConfig AutoDetectConfig(string val)
		{
			return GetFormatAndLength(val);
		}

		/// <summary>
		/// Value converters plus the dispatcher for inner multi-value elements; the element parsers
		/// below derive from it to reach the protected ParseId.
		/// </summary>
		class Parser
		{
			/// <summary>
			/// A second character of x or X in text longer than two characters selects hex on the
			/// rest, so "0x1F" is 31; the first character is not tested. All other text is decimal.
			/// Convert throws on bad digits or overflow.
			/// </summary>
			static uint ConvertToUInt32(string val)
			{
				uint			rc = 0;
				if (val.Length > 2)
				{
					if (val[1] == 'x' || val[1] == 'X')
					{
						rc = Convert.ToUInt32(val.Substring(2), 16);
					}
					else
					{
						rc = Convert.ToUInt32(val);
					}
				}
				else
				{
					rc = Convert.ToUInt32(val);
				}

				return rc;
			}
			/// <summary>
			/// Parses through 64 bits so the overflow message can name the text: "100000000" in
			/// base 16 is 2^32 and throws.
			/// </summary>
			static uint ConvertToUInt32(string val, int radix)
			{
				ulong tmp = ConvertToUInt64(val, radix);
				if (tmp > uint.MaxValue)
					throw new OverflowException(val + " is greater than UInt32.MaxValue (" + uint.MaxValue.ToString() + ")");
				return (uint)tmp;
			}

			static ulong ConvertToUInt64(string val)
			{
				ulong			rc = 0;
				if (val.Length > 2)
				{
					if (val[1] == 'x' || val[1] == 'X')
					{
						rc = Convert.ToUInt64(val.Substring(2), 16);
					}
					else
					{
						rc = Convert.ToUInt64(val);
					}
				}
				else
				{
					rc = Convert.ToUInt64(val);
				}

				return rc;
			}

			/// <summary>
			/// Convert.ToUInt64 with base 16 also accepts a 0x or 0X prefix; base 10 uses the
			/// overload without a radix.
			/// </summary>
			static ulong ConvertToUInt64(string val, int radix)
			{
				if (radix == 10)
					return Convert.ToUInt64(val);
				return Convert.ToUInt64(val, radix);
			}

			/// <summary>
			/// Replaces :: with explicit zero groups so the address splits into 8 groups, or 7 when
			/// it ends in dotted IPv4. "::1" becomes "0::1"; before "0" and after "1" leave 8 - 2 =
			/// 6 groups missing, giving "0:0:0:0:0:0:0:1". Text without :: comes back unchanged.
			/// </summary>
			static string ExpandIPv6String(string source)
			{
				int		doubleColon = source.IndexOf("::");

				if (doubleColon == 0) {
					source = "0" + source;
					doubleColon = 1;
				}

				// A trailing ::, as in "fe80::", gets a 0 appended so the part after it is not
				// empty.
				if (doubleColon != -1 && doubleColon == source.Length-2)
					source = source + "0";

				if (doubleColon > 0)
				{
					string		before = source.Substring(0, doubleColon);
					string		after = source.Substring(doubleColon+2);

					int		numMissing = 8 - (before.Split(new char[]{':'}).Length + after.Split(new char[]{':'}).Length);

					// Check for and account for an IPv4 address after the ipv6 address
					if (after.IndexOf('.') != -1)
						--numMissing;

					while (numMissing-- > 0)
						before += ":0";
					return before + ":" + after;
				}
				return source;
			}

			/// <summary>
			/// ASCII hex digits only, in either case.
			/// </summary>
			static bool IsHexDigit(char value)
			{
				if (value >= '0' && value <= '9')
					return true;
				if (value >= 'A' && value <= 'F')
					return true;
				if (value >= 'a' && value <= 'f')
					return true;
				return false;
			}
			static public bool IsHexDigits(string value)
			{
				foreach (char digit in value)
				{
					if (!IsHexDigit(digit))
						return false;
				}
				return true;
			}

			/// <summary>
			/// Char.IsDigit also accepts non-ASCII decimal digits, and an empty string gives true.
			/// </summary>
			static public bool IsDigits(string value)
			{
				foreach (char digit in value)
				{
					if (!Char.IsDigit(digit))
						return false;
				}
				return true;
			}

			/// <summary>
			/// 0 and 1 map to the shared Zero and One instances and other values to a new object;
			/// the three helpers below do the same for wider types.
			/// </summary>
			static MVInt32 CreateMVInt32(uint val) {
				if (val == 0) {
					return MVInt32.Zero;
				} else if (val == 1) {
					return MVInt32.One;
				}
				return new MVInt32(val);
			}
			static MVInt48 CreateMVInt48(ulong val) {
				if (val == 0) {
					return MVInt48.Zero;
				} else if (val == 1) {
					return MVInt48.One;
				}
				return new MVInt48(val);
			}
			static MVInt64 CreateMVInt64(ulong val) {
				if (val == 0) {
					return MVInt64.Zero;
				} else if (val == 1) {
					return MVInt64.One;
				}
				return new MVInt64(val);
			}
			static MVInt128 CreateMVInt128(uint128 val) {
				if (val == 0UL) {
					return MVInt128.Zero;
				} else if (val == 1UL) {
					return MVInt128.One;
				}
				return new MVInt128(val);
			}

			static MVValue ConvertToMVInt32(string ipAddress)
			{
				uint		val = 0;
				int			dots = 0;
				foreach (char current in ipAddress)
				{
					if (current == '.')
					{
						val = val << 8;
						++dots;
					}
					else
					{
						uint		tmp = (uint)current - (uint)'0';
						if (tmp > 9)
						{
							return null;
						}
						// (val & 0xFF) is at most 255, so tmp is at most 2559 and the check below
						// sees any octet over 255 before it is stored.
						tmp = tmp + ((val & 0xFF)*10);
						if (tmp > 255)
						{
							return null;
						}
						val = (val & 0xFFFFFF00) | tmp;
					}
				}
				if (dots != 3)
				{
					return null;
				}

				return CreateMVInt32(val);
			}

			static MVValue ConvertToMVInt32(string address, MVValueFormat format)
			{
				if (format == MVValueFormat.kIPv4)
				{
					return ConvertToMVInt32(address);
				}

				if (format == MVValueFormat.kFCID)
				{
					// Three hex fields packed high to low: "01.02.03" gives 0x010203. Any other
					// field count gives null.
					string[]	splits = address.Split(new char[]{'.'});
					if (splits.Length != 3)
					{
						return null;
					}

					uint		val = 0;

					for (int idx = 0; idx < 3; idx++)
					{
						val = (val << 8) | ConvertToUInt32(splits[idx], 16);
					}

					return CreateMVInt32(val);
					
				}

				return null;
			}

			/// <summary>
			/// Six hex octets, each at most 0xFF, packed high to low: "00:11:22:33:44:55" gives
			/// 0x001122334455. Another group count or a larger octet gives null.
			/// </summary>
			static MVValue ConvertToMVInt48(string macAddress)
			{
				string[]		octets = macAddress.Split(new char[]{':'});
				if (octets.Length != 6)
				{
					return null;
				}
					
				ulong		val = 0;
				for (int idx = 0; idx < 6; ++idx)
				{
					ulong		tmp = ConvertToUInt64(octets[idx], 16);
					if (tmp > 0xFF)
					{
						return null;
					}
					val = ((val << 8) | (tmp & 0xFF));
				}

				return CreateMVInt48(val);
			}

			/// <summary>
			/// After expansion, eight hex groups give 8 x 16 = 128 bits; with a dotted tail, six
			/// groups give 96 bits and the four decimal bytes the last 32. Wrong group counts give
			/// null.
			/// </summary>
			static MVValue ConvertToMVInt128(string ipAddress)
			{
				ipAddress = ExpandIPv6String(ipAddress);

				string[] hextets = ipAddress.Split(new char[]{':'});

				bool ender = (hextets[hextets.Length-1].IndexOf('.') != -1);
				uint128 val = 0UL;
				if (ender)
				{
					if (hextets.Length != 7)
					{
						return null;
					}

					for (int idx = 0; idx < 6; ++idx)
					{
						val = (val << 16) | ConvertToUInt64(hextets[idx], 16);
					}
					hextets = hextets[6].Split(new char[]{'.'});
					if (hextets.Length != 4)
					{
						return null;
					}
					for (int idx = 0; idx < 4; ++idx)
					{
						val = (val << 8) | ConvertToUInt64(hextets[idx], 10);
					}
				}
				else
				{
					if (hextets.Length != 8)
					{
						return null;
					}
					for (int idx = 0; idx < 8; ++idx)
					{
						val = (val << 16) | ConvertToUInt64(hextets[idx], 16);
					}
				}
				return CreateMVInt128(val);
			}
			/// <summary>
			/// Seven colon parts: the first is an integer, decimal or 0x hex, and the other six are
			/// hex bytes forming 48 bits, so "100:00:11:22:33:44:55" gives 100 and 0x001122334455.
			/// </summary>
			static MVValue ConvertToMVDualMV(string value)
			{
				string[]		splits = value.Split(new char[]{':'});
				if (splits.Length != 7)
				{
					return null;
				}

				uint			val1 = ConvertToUInt32(splits[0]);
				ulong			val2 = 0;
				for (int idx = 1; idx < 7; idx++)
				{
					val2 = (val2 << 8) | ConvertToUInt64(splits[idx], 16);
				}

				return new MVDualValue(CreateMVInt32(val1), CreateMVInt48(val2));
			}
			/// <summary>
			/// Same layout as the dual form with a second integer after the six bytes, so eight
			/// parts in all.
			/// </summary>
			static MVValue ConvertToMVTripleMV(string value)
			{
				string[] splits = value.Split(new char[] { ':' });
				if (splits.Length != 8)
				{
					return null;
				}

				uint val1 = ConvertToUInt32(splits[0]);
				ulong val2 = 0;
				for (int idx = 1; idx < 7; idx++)
				{
					val2 = (val2 << 8) | ConvertToUInt64(splits[idx], 16);
				}
				uint val3 = ConvertToUInt32(splits[7]);

				return new MVTripleValue(CreateMVInt32(val1), CreateMVInt48(val2), CreateMVInt32(val3));
			}
			/// <summary>
			/// Two colon-separated integers, e.g. "1:32", each decimal or 0x hex.
			/// </summary>
			static MVValue ConvertToMVDualAtm(string value)
			{
				string[]		splits = value.Split(new char[]{':'});
				if (splits.Length != 2)
				{
					return null;
				}

				uint			val1 = ConvertToUInt32(splits[0]);
				uint			val2 = ConvertToUInt32(splits[1]);

				return new MVDualValue(CreateMVInt32(val1), CreateMVInt32(val2));
			}
			/// <summary>
			/// Twelve hex bytes: the first six make one 48-bit value, the last six the other.
			/// </summary>
			static MVValue ConvertToMVDualMACMAC(string value)
			{
				string[]		splits = value.Split(new char[]{':'});
				if (splits.Length != 12)
				{
					return null;
				}

				ulong			val = 0;
				for (int i = 0; i < 6; i++)
				{
					val = (val << 8) | (ConvertToUInt64(splits[i], 16));
				}
				ulong			idVal = 0;
				for (int i = 6; i < 12; i++)
				{
					idVal = (idVal << 8) | (ConvertToUInt64(splits[i], 16));
				}

				return new MVDualValue(CreateMVInt48(val), CreateMVInt48(idVal));
			}

			static protected string ParseId(StreamingNode n)
			{
				return n.GetAttribute("id");
			}

			/// <summary>
			/// The keywords are tested before the format, so they apply to every format. The
			/// parameter is the text from the second character after the keyword up to, but not
			/// including, the last character: "removePacket(abc)" has length 17, so Substring(13,
			/// 3) gives "abc"; the bare keyword gives an empty parameter.
			/// </summary>
			public static MVValue ParseValue(string val, MVValueFormat format, int length)
			{
				if (val.StartsWith("removePacket", StringComparison.Ordinal)) {
					int vLength = val.Length;
					string param = vLength > 12 ? val.Substring (13, vLength - 14) : "";
					return new MVSpecial (MVValueType.kRemovePacket, param);
				}
				if (val.StartsWith("removeProtocol", StringComparison.Ordinal)) {
					int vLength = val.Length;
					string param = vLength > 14 ? val.Substring (15, vLength - 16) : "";
					return new MVSpecial (MVValueType.kRemoveProtocol, param);
				}
				if (val.StartsWith("notApplicable", StringComparison.Ordinal)) {
					int vLength = val.Length;
					string param = vLength > 13 ? val.Substring (14, vLength - 15) : "";
					return new MVSpecial (MVValueType.kNotApplicable, param);
				}
				if (val.StartsWith("reserveSlot", StringComparison.Ordinal)) {
					int vLength = val.Length;
					string param = vLength > 11 ? val.Substring(12, vLength - 13) : "";
					return new MVSpecial (MVValueType.kReserveSlot, param);
				}

				switch (format)
				{
					case MVValueFormat.kBool:
						{
							if (val.Equals("true", StringComparison.OrdinalIgnoreCase))
								return MVBool.True;
							else if(val.Equals("false", StringComparison.OrdinalIgnoreCase))
								return MVBool.False;
							return null;
						}
					case MVValueFormat.kString:
						{
							// Empty text or "0" gives an empty string; other text is read as hex
							// bytes, and whether it starts with '-' is passed along.
							if (String.IsNullOrEmpty(val) || val == "0")
								return new MVString (String.Empty);
							return new MVString (ParseHexValue (val), val[0] == '-');
						}
					case MVValueFormat.kFloat:
					case MVValueFormat.kFloatEng:
							// Invariant culture makes "1.5" parse the same under any locale;
							// lengths other than 32 throw.
							if (length == 32) {
								return new MVFloat32(float.Parse(val, System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
							}
							throw new NotSupportedException("MV Floats must be 32 bits");
					case MVValueFormat.kIPv4:
						{
							return ConvertToMVInt32(val);
						}
					case MVValueFormat.kIPv6:
						{
							return ConvertToMVInt128(val);
						}
					case MVValueFormat.kMAC:
						{
							return ConvertToMVInt48(val);
						}
					case MVValueFormat.kDecimalFixed2:
						{
							// The result is in hundredths: "12" and "12." give 1200, "12.5" gives
							// 5 x 10 + 1200 = 1250, "12.345" keeps two decimals, 34 + 1200 = 1234,
							// and ".5" gives 50 with no integer part added.
							int dot = val.IndexOf('.');
							int chopped = val.Length - dot - 1;
							if (dot == -1 || chopped == 0)
							{
								MVValue ret = ParseValue(dot == -1 ? val : val.Substring(0, dot), MVValueFormat.kDecimal, length);
								return ret.Multiply(100, length);
							}
							else
							{
								MVValue ret;
								if (chopped == 1) {
									// "1.0" = "1.0" => "10" => 10 (not "10.0" => "100")
									ret = ParseValue (val.Substring (dot + 1), MVValueFormat.kDecimal, length).Multiply (10, length);
								} else {
									// "1.003" = "1.00"
									ret = ParseValue (val.Substring (dot + 1, 2), MVValueFormat.kDecimal, length);
								}
								if (dot > 0)
								{
									ret = ret.Add(ParseValue(val.Substring(0, dot), MVValueFormat.kDecimal, length).Multiply(100, length), length);
								}
								return ret;
							}
						}
					case MVValueFormat.kDecimal:
						{
							// The length picks the integer type; the 32-bit path throws above
							// uint.MaxValue, and lengths over 128 are not supported.
							if(length <= 32)
							{
								return CreateMVInt32(ConvertToUInt32(val,10));
							}
							else if(length <= 48)
							{
								return CreateMVInt48(ConvertToUInt64(val,10));
							}
							else if(length <= 64)
							{
								return CreateMVInt64(ConvertToUInt64(val,10));
							}
							else if(length <= 128)
							{
								uint128 value = uint128.Parse(val);
								return CreateMVInt128(value);
							}
							throw new NotSupportedException();
						}
					case MVValueFormat.kDecimalSigned8:
						{
							// Range is -128 to 127, and values outside it give null. Negatives are
							// stored as their two's complement byte, so -1 becomes 255 and -128
							// becomes 128.
							if (length != 8)
							{
								throw new NotSupportedException();
							}
							int signedVal = int.Parse(val);
							if (signedVal < -128 || signedVal > 127) return null;
							if (signedVal < 0) signedVal += 256;
							return CreateMVInt32((uint)signedVal);
						}
					case MVValueFormat.kHex8WithSpaces:
                        val = val.Replace(" ", "");
                        //No break, fall into the Hex format because we are not handling
                        //pulling the value or length, but simply stripping the spaces.
                        
                        goto case MVValueFormat.kHex;
                    // Colons are stripped the same way, so "0A:0B" goes on as plain hex "0A0B"
                    // with the length unchanged.
                    case MVValueFormat.kHex8WithColons:
						val = val.Replace(":", "");

                        goto case MVValueFormat.kHex;

                    case MVValueFormat.kHex:
						{
							// Up to 64 bits, the radix-16 conversion handles an optional 0x prefix
							// itself.
							if (length <= 32)
							{
								return CreateMVInt32(ConvertToUInt32(val,16));
							} else if (length <= 48)
							{
								return CreateMVInt48(ConvertToUInt64(val, 16));
							}
							else if (length <= 64)
							{
								return CreateMVInt64(ConvertToUInt64(val,16));
							}
							else if (length <= 128)
							{
								// From 65 to 128 bits the digits are split into halves: the last
								// 16 form lo and the rest form hi, so 20 digits give hi from the
								// first 4. Only a lowercase 0x is stripped here.
								if (val.StartsWith ("0x"))
									val = val.Substring (2);

								// The Parse(hex) can't handle the full 32-nibble case since it will be interpreted as a signed number
								ulong hi = 0UL, lo = 0UL;
								if (val.Length > 16)
								{
									hi = ConvertToUInt64(val.Substring(0, val.Length - 16), 16);
									lo = ConvertToUInt64(val.Substring(val.Length - 16), 16);
								}
								else
								{
									lo = ConvertToUInt64(val, 16);
								}

								uint128 value = new uint128(hi, lo);
								return CreateMVInt128(value);
							}
							// Above 128 bits the digits become a big-endian byte array sized from
							// length.
							return new MVIntArb(ParseHexValue(val, length), MVValueBinaryFormat.kBigEndian, length);
						}
					case MVValueFormat.kVarLenHex:
						{
							// First, pull out the <#bytes> prefix
							int comma = val.IndexOf(',');
							// The text is "<byte count>,<hex>": "4,0x1F" gives 4 bytes and 0x1F
							// parsed as hex at the given length. Text without a comma gives null.
							if (comma == -1)
								return null;
							int bytes = Int32.Parse (val.Substring(0, comma));
							string valPart = val.Substring (comma+1);
							// Second, parse the remainder as a normal hex string
							MVValue v = ParseValue (valPart, MVValueFormat.kHex, length);
							if (v == null)
								return null;
							// Third, create an MVIntVarLen from the recursively parsed value
							return new MVVarLenInt (v, bytes);
						}
					case MVValueFormat.kMACVLAN:
						{
							return ConvertToMVDualMV(val);
						}
					case MVValueFormat.kATM:
						{
							return ConvertToMVDualAtm(val);
						}
					case MVValueFormat.kMACSiteId:
						{
							return ConvertToMVDualMV(val);
						}
					case MVValueFormat.kMACVLANSiteId:
						{
							return ConvertToMVTripleMV(val);
						}
					case MVValueFormat.kFCID:
						{
							return ConvertToMVInt32(val, format);
						}
					case MVValueFormat.kMACMAC:
						{
							return ConvertToMVDualMACMAC(val);
						}
				}

				// Formats with no case above, such as kUnknown and kDebug, give null.
				return null;
			}

			/// <summary>
			/// Derives a bit length for callers that have none: the character count without a
			/// leading '-', rounded up to even, minus 2 for a 0x prefix, times 4. "0x123" has 5
			/// characters, rounds to 6, leaves 4 digits and gives 16 bits. val must be non-empty.
			/// </summary>
			static byte[] ParseHexValue(string val)
			{
				int length = val.Length;
				if (val [0] == '-')
					length--;
				if ((length & 1) != 0)
				{
					length++;
				}

				if (val.StartsWith ("0x"))
					length -= 2;

				length = length << 2;

				return ParseHexValue(val, length);
			}

			/// <summary>
			/// Skips a '-' and a 0x prefix, then fills ceil(length / 8) bytes big-endian and
			/// right-aligned, padding an odd digit count with a leading 0; more digit pairs than
			/// bytes throw. With 4 bytes and "1234", i = 0 writes 0x12 at 4 + (0 - 4) / 2 = 2 and i
			/// = 2 writes 0x34 at 3, leaving bytes 0 and 1 zero.
			/// </summary>
			static byte[] ParseHexValue(string val, int length)
			{
				int		offset = 0;
				if (val [0] == '-')
					offset = 1;
				if( val.Length > offset+2 && val.Substring(offset, 2) == "0x" ) offset+=2;
				if( offset > 0 ) val = val.Substring(offset);

				int		numBytes = length/8;
				if ((length % 8) != 0)
				{
					numBytes++;
				}

				if( (val.Length >> 1) > numBytes ) throw new ArgumentException("Hex value length exceeds "+(((length % 8) != 0) ? length.ToString()+" bits" : numBytes.ToString()+" byte(s)"));

				if( (val.Length & 1) != 0 ) val = "0" + val;
				byte[] rc = new byte[numBytes];
				for (int i = 0; i < val.Length; i += 2)
				{
					rc[rc.Length+(i-val.Length)/2] = Convert.ToByte(val.Substring(i, 2), 16);
				}
				return rc;
			}

			/// <summary>
			/// Trailing whitespace is trimmed and the length is derived from the text and format;
			/// null text is passed on as is.
			/// </summary>
			public static MVValue ParseValue(StreamingNode n, MVValueFormat format)
			{
				string val = n.GetText();
				if (val != null)
				{
					val = val.TrimEnd();
				}
				return Parse.ParseValue(val, format);
			}
			/// <summary>
			/// Same with an explicit length, as used by every parser that has a config.
			/// </summary>
			public static MVValue ParseValue(StreamingNode n, MVValueFormat format, int length)
			{
				string val = n.GetText();
				if (val != null)
				{
					val = val.TrimEnd();
				}
				return Parse.ParseValue(val, format, length);
			}
			/// <summary>
			/// Element text is trimmed and read as decimal or 0x hex; the attribute overloads below
			/// do not trim.
			/// </summary>
			public static uint ParseInteger(StreamingNode n)
			{
				string val = n.GetText();
				val = val.TrimEnd();
				return ConvertToUInt32(val);
			}
			public static uint ParseInteger(StreamingNode n, string attrName)
			{
				string val = n.GetAttribute(attrName);
				return ConvertToUInt32(val);
			}
			public static ulong ParseLongInteger(StreamingNode n)
			{
				string val = n.GetText();
				val = val.TrimEnd();
				return ConvertToUInt64(val);
			}
			public static ulong ParseLongInteger(StreamingNode n, string attrName)
			{
				string val = n.GetAttribute(attrName);
				return ConvertToUInt64(val);
			}
			/// <summary>
			/// Boolean.TryParse accepts only true or false, in any case; missing or other text
			/// gives false.
			/// </summary>
			public static bool ParseBoolean(StreamingNode n)
			{
				bool val;
				Boolean.TryParse(n.GetText(), out val);
				return val;
			}
			public static bool ParseBoolean(StreamingNode n, string attrName)
			{
				bool val;
				Boolean.TryParse(n.GetAttribute(attrName), out val);
				return val;
			}
			/// <summary>
			/// Unknown or missing format names become kUnknown. The length attribute is required,
			/// since Int32.Parse throws on null.
			/// </summary>
			public static MVConfig ParseConfig(StreamingNode n)
			{
				MVValueFormat	format;
				switch (n.GetAttribute("format"))
				{
					case "bool":
						format = MVValueFormat.kBool;
						break;
					case "string":
						format = MVValueFormat.kString;
						break;
					case "float":
						format = MVValueFormat.kFloat;
						break;
					case "floatEng":
						format = MVValueFormat.kFloatEng;
						break;
					case "ipv4":
						format = MVValueFormat.kIPv4;
						break;
					case "ipv6":
						format = MVValueFormat.kIPv6;
						break;
					case "mac":
						format = MVValueFormat.kMAC;
						break;
					case "decimal":
						format = MVValueFormat.kDecimal;
						break;
					case "decimalSigned8":
						format = MVValueFormat.kDecimalSigned8;
						break;
					case "hex":
						format = MVValueFormat.kHex;
						break;
					case "debug":
						format = MVValueFormat.kDebug;
						break;
					case "macVlan":
						format = MVValueFormat.kMACVLAN;
						break;
					case "atm":
						format = MVValueFormat.kATM;
						break;
					case "macSiteId":
						format = MVValueFormat.kMACSiteId;
						break;
					case "macVlanSiteId":
						format = MVValueFormat.kMACVLANSiteId;
						break;
					case "fcid":
						format = MVValueFormat.kFCID;
						break;
					case "hex8WithSpaces":
						format = MVValueFormat.kHex8WithSpaces;
						break;
					case "hex8WithColons":
						format = MVValueFormat.kHex8WithColons;
						break;
					case "macMac":
						format = MVValueFormat.kMACMAC;
						break;
					case "varLenHex":
						format = MVValueFormat.kVarLenHex;
						break;
					case "decimalFixed2":
						format = MVValueFormat.kDecimalFixed2;
						break;
					default:
						format = MVValueFormat.kUnknown;
						break;
				}
				int length = Int32.Parse (n.GetAttribute("length"));
				//Trivial settings, no reason to GC
				return CreateMVConfig(format, length);
			}

			/// <summary>
			/// Each branch's parser checks the tag again. An unknown tag gives null, which the list
			/// and nest parsers store as an element.
			/// </summary>
			public static MVValueSequence ParseInnerMultiValue(StreamingNode n, MVConfig cfg)
			{
				switch (n.GetTagName())
				{
					case "array":
						return ArrayParser.ParseArrayNode(n, cfg);
					case "counter":
						return CounterParser.ParseCounterNode(n, cfg);
					case "list":
						return ListParser.ParseListNode(n, cfg);
					case "mesh":
						return MeshParser.ParseMeshNode(n, cfg);
					case "nest":
						return NestParser.ParseNestNode(n, cfg);
					case "limit":
						return LimitParser.ParseLimitNode(n, cfg);
					case "idmap":
						return IdmapParser.ParseIdmapNode(n, cfg);
					case "strFormat":
						return StrFormatParser.ParseStrFormatNode(n, cfg);
					case "random":
						return RandomParser.ParseRandomNode(n, cfg);
					case "minmax":
						return MinMaxFilterParser.ParseMinMaxFilter(n, cfg);
					case "subset":
						return SubsetParser.ParseSubsetParser(n, cfg);
					case "randomNoDups":
						return RandomNoDupsParser.ParseRandomNoDupsNode(n, cfg);
				}
				return null;
			}

		}

		class CounterParser : Parser
		{
			/// <summary>
			/// Children are matched by name only, so their tag does not matter and unknown names
			/// are ignored. increment defaults to true and stepCount to 1; missing start or step
			/// values stay null.
			/// </summary>
			public static MVValueSequence ParseCounterNode(StreamingNode n, MVConfig cfg)
			{
				if (n.GetTagName() != "counter")
					return null;

				string				id;
				MVValue				startValue 		= null;
				MVValue				stepValue		= null;
				ulong				stepCount		= 1;
				bool				shouldIncrement = true;

				id = ParseId(n);
				foreach (StreamingNode child in n)
				{
					switch (child.GetAttribute("name"))
					{
						case "startValue":
							{
								startValue = Parser.ParseValue(child, cfg.format, cfg.length);
								break;
							}
						case "stepValue":
							{
								stepValue = Parser.ParseValue(child, cfg.format, cfg.length);
								break;
							}
						case "stepCount":
							{
								stepCount = Parser.ParseLongInteger(child);
								break;
							}
						case "increment":
							{
								shouldIncrement = Parser.ParseBoolean(child);
								break;
							}
					}
				}

				return new MVCounter(startValue, stepValue, stepCount, shouldIncrement, id, cfg);
			}
		}
		class ArrayParser : Parser
		{
			/// <summary>
			/// With a known encoding, each child's text is packed Base64: each character from the
			/// standard Base64 alphabet adds 6 bits to the current element. maxBits is a character
			/// count per element: 6 x 6 = 36 bits cover 32-bit values, 11 x 6 = 66 cover 64 and 22
			/// x 6 = 132 cover 128. An element ends after that many characters or at a comma. With
			/// no known encoding, each child is parsed as a plain value.
			/// </summary>
			public static MVValueSequence ParseArrayNode(StreamingNode n, MVConfig cfg)
			{
				if (n.GetTagName() != "array")
					return null;

				string id = ParseId(n);
				string sz = n.GetAttribute("count");
				int count = sz != null ? Int32.Parse(sz) : 0;	// Value sequence count is unsigned, but 32bits should still be enough for an array
				string encoding = n.GetAttribute("encoding");

				ISink sink = null;
				int maxBits = 0;
				if (encoding == "n32b64wc")
				{
					sink = new Sink32 (count, id, cfg);
					maxBits = 6;
				}
				else if (encoding == "n64b64wc")
				{
					sink = new Sink64 (count, id, cfg);
					maxBits = 11;
				}
				else if (encoding == "n128b64wc")
				{
					sink = new Sink128 (count, id, cfg);
					maxBits = 22;
				}
				else if (encoding == "bool32b64wc")
				{
					sink = new SinkBool32 (count, id, cfg);
					maxBits = 6;
				}

				if (sink != null)
				{
					foreach (StreamingNode child in n)
					{
						string val = child.GetText();
						int curBit = 0, bitLength = 0;
						while (curBit < val.Length)
						{
							char c = val [curBit++];
							if (c == ',')
							{
								// A comma flushes even when nothing is held, which stores 0: "B,C"
								// gives 1 and 2, and "B,,C" gives 1, 0 and 2.
								sink.Flush ();
								bitLength = 0;
							}
							else
							{
								if (c >= 'A' && c <= 'Z')
									sink.AddBits (c - 'A');
								else if (c >= 'a' && c <= 'z')
									sink.AddBits (c - 'a' + 26);
								else if (c >= '0' && c <= '9')
									sink.AddBits (c - '0' + 26 * 2);
								else if (c == '+')
									sink.AddBits (62);
								else if (c == '/')
									sink.AddBits (63);

								// Every non-comma character counts toward maxBits, including
								// characters outside the alphabet, which add no bits.
								if (++bitLength == maxBits)
								{
									sink.Flush ();
									bitLength = 0;
								}
							}
						}
						// A partial element left at the end of a child's text is flushed; elements
						// from all children go into the one sink.
						if (bitLength != 0)
						{
							sink.Flush ();
						}
					}
					return sink.Get ();
				}

				MVArrayBuilder a = new MVArrayBuilder(id, cfg);

				foreach (StreamingNode child in n)
				{
					a.Add(Parser.ParseValue(child, cfg.format, cfg.length));
				}
				return a.Get();
			}

			/// <summary>
			/// Shifts 6-bit groups into a held value and turns each held value into an element on
			/// Flush; Get builds the sequence.
			/// </summary>
			interface ISink
			{
				void AddBits (int v);
				void Flush ();
				MVValueSequence Get ();
			}

			/// <summary>
			/// Leading bits shift out of the 32-bit holder, so six characters keep the low 32 of
			/// their 36 bits. count is not stored.
			/// </summary>
			class Sink32 : ISink
			{
				System.Collections.Generic.List<uint> m_native32;
				uint m_hold;
				string m_trafficId;
				MVConfig m_config;

				public Sink32 (int count, string trafficId, MVConfig cfg)
				{
					m_native32 = new System.Collections.Generic.List<uint> ();
					m_trafficId = trafficId;
					m_config = cfg;
				}

				public void AddBits (int v) {
					m_hold = (m_hold << 6) | (uint)v;
				}

				public void Flush ()
				{
					m_native32.Add(m_hold);
					m_hold = 0;
				}

				public MVValueSequence Get ()
				{
					return new MVArray (m_native32, m_trafficId, m_config);
				}
			}

			class Sink64 : ISink
			{
				System.Collections.Generic.List<ulong> m_native64;
				ulong m_hold;
				string m_trafficId;
				MVConfig m_config;

				public Sink64 (int count, string trafficId, MVConfig cfg)
				{
					m_native64 = new System.Collections.Generic.List<ulong> ();
					m_trafficId = trafficId;
					m_config = cfg;
				}

				public void AddBits (int v)
				{
					m_hold = (m_hold << 6) | (uint)v;
				}

				public void Flush ()
				{
					m_native64.Add(m_hold);
					m_hold = 0;
				}

				public MVValueSequence Get ()
				{
					return new MVArray (m_native64, m_trafficId, m_config);
				}
			}

			class Sink128 : ISink
			{
				System.Collections.Generic.List<uint128> m_native128;
				uint128 m_hold;
				string m_trafficId;
				MVConfig m_config;

				public Sink128 (int count, string trafficId, MVConfig cfg)
				{
					m_native128 = new System.Collections.Generic.List<uint128> ();
					m_trafficId = trafficId;
					m_config = cfg;
				}

				public void AddBits (int v)
				{
					m_hold = (m_hold << 6) | (ulong)(uint)v;
				}

				public void Flush ()
				{
					m_native128.Add(m_hold);
					m_hold = uint128.Zero;
				}

				public MVValueSequence Get ()
				{
					return new MVArray (m_native128, m_trafficId, m_config);
				}
			}

			/// <summary>
			/// Keeps the packed words plus the count, which CreateBoolFrom32 receives together with
			/// them.
			/// </summary>
			class SinkBool32 : ISink
			{
				System.Collections.Generic.List<uint> m_native32;
				uint m_hold;
				int m_boolCount;
				string m_trafficId;
				MVConfig m_config;

				public SinkBool32 (int boolCount, string trafficId, MVConfig cfg)
				{
					m_native32 = new System.Collections.Generic.List<uint>();
					m_boolCount = boolCount;
					m_trafficId = trafficId;
					m_config = cfg;
				}

				public void AddBits (int v)
				{
					m_hold = (m_hold << 6) | (uint)v;
				}

				public void Flush ()
				{
					m_native32.Add(m_hold);
					m_hold = 0;
				}

				public MVValueSequence Get ()
				{
					return MVArray.CreateBoolFrom32 (m_native32, m_boolCount, m_trafficId, m_config);
				}
			}
		}

		class ListParser : Parser
		{
			/// <summary>
			/// Each child becomes one list element, in document order.
			/// </summary>
			public static MVValueSequence ParseListNode(StreamingNode n, MVConfig cfg)
			{
				if (n.GetTagName() != "list")
					return null;

				MVListBuilder	l = new MVListBuilder();
				foreach (StreamingNode child in n)
				{
					l.Add(Parser.ParseInnerMultiValue(child, cfg));
				}
				return l.Get();
			}
		}

		class MeshParser : Parser
		{
			/// <summary>
			/// countBetweenSteps and totalCount are required attributes and replace the defaults of
			/// 1; only the first child is wrapped, and no child gives null.
			/// </summary>
			public static MVValueSequence ParseMeshNode(StreamingNode n, MVConfig cfg)
			{
				if (n.GetTagName() != "mesh")
					return null;

				ulong				countBetweenSteps = 1;
				ulong				totalCount = 1;

				countBetweenSteps	= Parser.ParseLongInteger(n, "countBetweenSteps");
				totalCount			= Parser.ParseLongInteger(n, "totalCount");

				MVValueSequence inner = null;

				foreach (StreamingNode child in n) {
					inner = new MVMeshedSequence(Parser.ParseInnerMultiValue(child, cfg), countBetweenSteps, totalCount);
					break;
				}

				return inner;
			}
		}

		class NestParser : Parser
		{
			/// <summary>
			/// All children are parsed in order; the optional idsFrom attribute is parsed as an
			/// integer and handed to MVNest.
			/// </summary>
			public static MVValueSequence ParseNestNode(StreamingNode n, MVConfig cfg)
			{
				if (n.GetTagName() != "nest")
					return null;

				string		idsFrom = n.GetAttribute("idsFrom");
				ArrayList	seqs = new ArrayList();

				foreach (StreamingNode child in n)
				{
					seqs.Add(Parser.ParseInnerMultiValue(child, cfg));
				}

				if (idsFrom == null)
				{
					return new MVNest((MVValueSequence[])seqs.ToArray(typeof(MVValueSequence)));
				}
				return new MVNest((MVValueSequence[])seqs.ToArray(typeof(MVValueSequence)), Int32.Parse(idsFrom));
			}
		}

		class LimitParser : Parser
		{
			/// <summary>
			/// start and count are required attributes; only the first child is wrapped, and no
			/// child gives null.
			/// </summary>
			public static MVValueSequence ParseLimitNode(StreamingNode n, MVConfig cfg)
			{
				if (n.GetTagName() != "limit")
					return null;

				ulong start = Parser.ParseLongInteger(n, "start");
				ulong count = Parser.ParseLongInteger(n, "count");

				MVValueSequence inner = null;

				foreach (StreamingNode child in n)
				{
					inner = new MVLimit(Parser.ParseInnerMultiValue(child, cfg), start, count);
					break;
				}

				return inner;
			}
		}

		class IdmapParser : Parser
		{
			/// <summary>
			/// The ids and values wrappers each supply their first inner element; other children
			/// are ignored, and a later wrapper of the same kind overrides an earlier one. Without
			/// ids, they are taken from values.
			/// </summary>
			public static MVValueSequence ParseIdmapNode(StreamingNode n, MVConfig cfg)
			{
				if (n.GetTagName() != "idmap")
					return null;

				MVValueSequence	ids = null;
				MVValueSequence	values = null;

				foreach (StreamingNode child in n)
				{
					if (child.GetTagName() == "ids")
					{
						foreach (StreamingNode child2 in child)
						{
							ids = Parser.ParseInnerMultiValue(child2, cfg);
							break;
						}
					}
					else if (child.GetTagName() == "values")
					{
						foreach (StreamingNode child2 in child)
						{
							values = Parser.ParseInnerMultiValue(child2, cfg);
							break;
						}
					}
				}

				if (ids == null)
				{
					//People have been using idmap to produce dual value sequences, without specifying ids.
					ids = MVIdMap.RemoveIds(values);
				}
				return new MVIdMap(ids, values);
			}
		}

		class StrFormatParser : Parser
		{
			/// <summary>
			/// The format attribute is required, else null. value children are parsed with the
			/// config's format and a length from GetLength, valueFormatOptions children are kept in
			/// order, and every other child is parsed as a full multiValue with its own config, so
			/// a child with another tag adds null. The options overload is used only when at least
			/// one options child exists.
			/// </summary>
			public static MVValueSequence ParseStrFormatNode(StreamingNode n, MVConfig cfg)
			{
				if (n.GetTagName() != "strFormat")
					return null;

				string	format = n.GetAttribute("format");
				if (format == null)
				{
					return null;
				}

				System.Collections.Generic.List<MVValueSequence> args = new System.Collections.Generic.List<MVValueSequence>();
				MVValue				value = null;
				System.Collections.Generic.List<MVValueFormatOptions> formatOptions = null;

				foreach (StreamingNode child in n)
				{
					if (child.GetTagName() == "value")
					{
						value = Parser.ParseValue(child, cfg.format);
						continue;
					}

					if(child.GetTagName() == "valueFormatOptions")
					{
						MVValueFormatOptions options = ParseMVValueFormatOptions(child);
						if (formatOptions == null)
							formatOptions = new System.Collections.Generic.List<MVValueFormatOptions>();
						formatOptions.Add(options);
						continue;
					}

					args.Add(Parse.ParseMultiValue(child));
				}

				if(formatOptions == null)
				{
					return new MVStrFormat(format, args.ToArray(), value, cfg);
				}

				return new MVStrFormat(format, formatOptions.ToArray(), args.ToArray(), value, cfg);
			}

		}

		class RandomParser : Parser
		{
			/// <summary>
			/// The seed attribute is required. fixedBits and mask come from value children by name,
			/// and a multiValue child, parsed with its own config, supplies values, which stays
			/// null otherwise.
			/// </summary>
			public static MVValueSequence ParseRandomNode(StreamingNode n, MVConfig cfg)
			{
				if (n.GetTagName() != "random")
					return null;

				string				id = ParseId(n);
				uint				seed = Parser.ParseInteger(n, "seed");
				MVValue				fixedBits = null;
				MVValue				mask = null;
				MVValueSequence		values = null;

				foreach (StreamingNode child in n)
				{
					if (child.GetTagName() == "value")
					{
						string tag = child.GetAttribute("name");
						if (tag == "fixedBits")
							fixedBits = Parser.ParseValue(child, cfg.format, cfg.length);
						if (tag == "mask")
							mask = Parser.ParseValue(child, cfg.format, cfg.length);
					}

					else if (child.GetTagName() == "multiValue")
						values = Parse.ParseMultiValue(child);
				}

				return new MVRandom(fixedBits, mask, cfg, id, seed, values);
			}
		}

		class MinMaxFilterParser : Parser
		{
			public static MVValueSequence ParseMinMaxFilter(StreamingNode root, MVConfig cfg)
			{
				if (root.GetTagName() != "minmax")
					return null;

				MVValue				minValue = null;
				MVValue				maxValue = null;
				MVValueSequence		values = null;
				// Rollover is on only for the exact text "1".
				bool				rollover = root.GetAttribute("rollover") == "1";

				foreach (StreamingNode child in root)
				{
					if (child.GetTagName() == "value")
					{
						switch (child.GetAttribute("name"))
						{
							case "minValue":
								minValue = Parser.ParseValue(child, cfg.format, cfg.length);
								break;
							case "maxValue":
								maxValue = Parser.ParseValue(child, cfg.format, cfg.length);
								break;
						}
					} 
					else if (child.GetTagName() == "multiValue")
					{
						values = Parse.ParseMultiValue(child);
					}
				}

				return new MVMinMaxFilter(values, minValue, maxValue, rollover);
			}
		}

		class SubsetParser : Parser
		{
			/// <summary>
			/// offset, step and countPerStep are all required; only the first child is wrapped.
			/// </summary>
			public static MVValueSequence ParseSubsetParser(StreamingNode root, MVConfig cfg)
			{
				if (root.GetTagName() != "subset")
					return null;

				ulong offset = Parser.ParseLongInteger(root, "offset");
				ulong step = Parser.ParseLongInteger(root, "step");
				ulong countPerStep = Parser.ParseLongInteger(root, "countPerStep");
				MVValueSequence inner = null;

				foreach (StreamingNode child in root) {
					inner = new MVSubset (Parser.ParseInnerMultiValue (child, cfg), offset, step, countPerStep);
					break;
				}

				return inner;
			}
		}

		class RandomNoDupsParser : Parser
		{
			/// <summary>
			/// seed, start and count are required. Children are matched by name alone, whatever
			/// their tag.
			/// </summary>
			public static MVValueSequence ParseRandomNoDupsNode(StreamingNode n, MVConfig cfg)
			{
				if (n.GetTagName() != "randomNoDups")
					return null;

				MVValue				minValue = null;
				MVValue				maxValue = null;
				MVValue				stepValue = null;
				uint				seed = Parser.ParseInteger(n, "seed");
				ulong				start = Parser.ParseLongInteger(n, "start");
				ulong				count = Parser.ParseLongInteger(n, "count");
				ulong				stride;

				if (n.GetAttribute("stride") != null)
				{
					//One would like to assume that a value of 0 would mean random, i.e. RandomNoDupsSequence.RandomStride.
					//However, someone also thought it made sense to create multi-value sequences with these stride values that
					//collided with RandomNoDupsSequence.kSkipStride. So the best we can do now is treat random as another big stride.
					stride = Parser.ParseLongInteger(n, "stride");
				}
				else
				{
					// Without a stride attribute, a true reverseDirection gives ulong.MaxValue and
					// anything else, including a missing attribute, gives 1.
					bool reverseDirection = Parser.ParseBoolean(n, "reverseDirection");
					if (reverseDirection)
					{
						stride = ulong.MaxValue;
					}
					else
					{
						stride = 1;
					}
				}
				// id is an empty string when the attribute is absent.
				string id = n.GetAttribute("id") ?? "";

				foreach (StreamingNode child in n)
				{
					switch (child.GetAttribute("name"))
					{
						case "minValue":
							minValue = Parser.ParseValue(child, cfg.format, cfg.length);
							break;
						case "maxValue":
							maxValue = Parser.ParseValue(child, cfg.format, cfg.length);
							break;
						case "stepValue":
							stepValue = Parser.ParseValue(child, cfg.format, cfg.length);
							break;
					}
				}
				return new MVRandomNoDups(minValue, maxValue, stepValue, seed, start, count, stride, id, cfg);
			}
		}
	}
}
