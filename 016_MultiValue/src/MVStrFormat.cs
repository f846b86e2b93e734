using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace MultiValue
{
  /// <summary>
  /// Wraps 2 or more MVValueSequences and formats a string out of them.
  /// </summary>
  public class MVStrFormat : MVValueSequence
  {
    private readonly MVValue m_fixedValue;
    private readonly MVConfig m_cfg;
    private readonly string[] m_formatPieces;
    private readonly MVValueFormatOptions[] m_formatOptionsPieces;
    private readonly MVValueSequence[] m_valSeqs;

    /// <summary>
    /// Internal constructor that doesn't perform a clone so that implementation
    /// can avoid unnecessary garbage.
    /// </summary>
    private MVStrFormat(string[] formatStrPieces, MVValueFormatOptions[] formatOptionsPieces, MVValueSequence[] valSeqs, MVValue fixedValue, MVConfig cfg)
    {
      m_fixedValue = fixedValue;
      m_cfg = cfg;
      m_formatPieces = formatStrPieces;
      m_formatOptionsPieces = formatOptionsPieces;
      m_valSeqs = valSeqs;
    }

    /// <summary>
    /// "decimal" formats each MVValueSequence as decimal
    /// "hex" formats each MVValueSequence as hexadecimal
    /// "string" creates a multi trafic id sequence
    ///   (currently all queries except GetCount() will only report the first id)
    /// </summary>
    public MVStrFormat(string formatStr, MVValueSequence[] valSeqs, MVValue fixedValue, MVConfig cfg)
    {
      m_fixedValue = fixedValue;
      m_cfg = cfg;
      // Each '*' marks a value slot, so the format needs exactly one '*' per value sequence.
      // Example: "a*-*" gives the pieces "a", "-" and "" for two sequences.
      m_formatPieces = formatStr.Split('*');
      m_formatOptionsPieces = null;
      // The array is cloned to protect against caller changes, but the sequences inside it are
      // shared.
      m_valSeqs = (MVValueSequence[])valSeqs.Clone();
    }

    /// <summary>
    /// "decimal" formats each MVValueSequence as decimal
    /// "hex" formats each MVValueSequence as hexadecimal
    /// "string" creates a multi trafic id sequence
    ///   (currently all queries except GetCount() will only report the first id)
    /// </summary>
    public MVStrFormat(string formatStr, MVValueFormatOptions[] formatOptionsPieces, MVValueSequence[] valSeqs, MVValue fixedValue, MVConfig cfg)
    {
      m_fixedValue = fixedValue;
      m_cfg = cfg;
      m_formatPieces = formatStr.Split('*');
      m_formatOptionsPieces = formatOptionsPieces;
      m_valSeqs = (MVValueSequence[])valSeqs.Clone();
    }

    /// <summary>
    /// Creates a multi trafic id sequence
    ///   (currently all queries except GetCount() will only report the first id)
    /// </summary>
    public MVStrFormat(string formatStr, MVValueSequence[] valSeqs)
      : this(formatStr, valSeqs, new MVString("dummy"), new MVConfig(MVValueFormat.kString, 256))
    {
    }

    /// <summary>
    /// Creates a multi trafic id sequence
    ///   (currently all queries except GetCount() will only report the first id)
    /// </summary>
    public MVStrFormat(string formatStr, MVValueFormatOptions[] formatOptionsPieces, MVValueSequence[] valSeqs)
    {
      m_fixedValue = new MVString("dummy");
      m_cfg = new MVConfig(MVValueFormat.kString, 256);
      m_formatPieces = formatStr.Split('*');
      m_formatOptionsPieces = formatOptionsPieces;
      m_valSeqs = (MVValueSequence[])valSeqs.Clone();
    }

    /// <summary>
    /// Creates a multi trafic id sequence
    ///   (currently all queries except GetCount() will only report the first id)
    /// </summary>
    public MVStrFormat(string[] formatStrPieces, MVValueSequence[] valSeqs)
      : this((string[])formatStrPieces.Clone(), null, (MVValueSequence[])valSeqs.Clone(), new MVString("dummy"), new MVConfig(MVValueFormat.kString, 256))
    {
    }

    /// <summary>
    /// Creates a multi trafic id sequence
    ///   (currently all queries except GetCount() will only report the first id)
    /// </summary>
    public MVStrFormat(string[] formatStrPieces, MVValueFormatOptions[] formatOptionsPieces, MVValueSequence[] valSeqs)
      : this((string[])formatStrPieces.Clone(), (MVValueFormatOptions[])formatOptionsPieces.Clone(), (MVValueSequence[])valSeqs.Clone(), new MVString("dummy"), new MVConfig(MVValueFormat.kString, 256))
    {
    }

    /// <summary>
    /// Returns a copy of the input value sequences.
    /// </summary>
    public MVValueSequence[] GetValueSequences()
    {
      return (MVValueSequence[])m_valSeqs.Clone();
    }

    /// <summary>
    /// Returns the string used to format the string during GetId.
    /// Elements of input MVValueSequences are given as '*'s.
    /// </summary>
    public string GetFormat()
    {
      return String.Join("*", m_formatPieces);
    }

    /// <summary>
    /// Returns the format options used to format the output string during GetId.
    /// </summary>
    public MVValueFormatOptions[] GetFormatOptions()
    {
      return m_formatOptionsPieces != null ? (MVValueFormatOptions[])m_formatOptionsPieces.Clone() : null;
    }

    /// <summary>
    /// Returns the MV field that stays constant across all rows.
    /// (in "string" mode since MVs are required to be of fixed length
    /// (based on MVConfig length) there is an artificial value provided).
    /// </summary>
    public MVValue GetFixedValue()
    {
      return m_fixedValue;
    }

    public MVValue GetValue(ulong index)
    {
      // In string mode the row value is the id text itself. Otherwise every row carries the same
      // fixed value.
      if (m_cfg.format == MVValueFormat.kString) {
        return new MVString(GetId(index));
      } else {
        return m_fixedValue;
      }
    }

    private static string FormatValue(MVValue val, MVConfig cfg, MVValueFormatOptions opts)
    {
      // Padding applies only to decimal output and only when more than one digit is asked for. Hex
      // and string output ignore leadingZeros.
      if (opts != null && opts.leadingZeros > 1 && cfg.format == MVValueFormat.kDecimal) {
        return val.Format(MVValueFormat.kDecimal).PadLeft(opts.leadingZeros, '0');
      } else {
        return val.Format(cfg.format);
      }
    }

    /// <summary>
    /// Returns the id (string produced by a MVStrFormat()) corresponding
    /// to the given 0-based index.  The index must be less
    /// than GetCount().
    /// </summary>
    public string GetId(ulong index)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append(m_formatPieces[0]);
      // The format pieces outnumber the value sequences by one, so slot i sits between piece i and
      // piece i+1. Example: pieces "a","b","c" with values 1 and 2 give "a1b2c".
      for (int i = 0; i < m_formatPieces.Length - 1; ++i) {
        sb.Append(FormatValue(m_valSeqs[i].GetValue(index), m_valSeqs[i].GetConfig(), m_formatOptionsPieces == null ? null : m_formatOptionsPieces[i]));
        sb.Append(m_formatPieces[i + 1]);
      }
      return sb.ToString();
    }

    public ulong GetCount()
    {
      // The count comes from the first sequence only, so every input sequence is expected to have
      // at least this many rows.
      return m_valSeqs[0].GetCount();
    }

    public MVConfig GetConfig()
    {
      return m_cfg;
    }

    public MVValueSequenceEnumerator GetSubsetEnumerator(ulong start, ulong count)
    {
      return new MVStrFormatEnumerator(this, start, count);
    }

    public string ToString(MVValueFormat format)
    {
      return ToString();
    }

    private class MVStrFormatEnumerator : MVValueSequenceEnumerator
    {
      private MVStrFormat m_seq;

      private string m_current;
      private MVValue m_currentMV;
      private ulong m_idx;
      private ulong m_remaining;

      private MVValueSequenceEnumerator[] m_enums;


      public MVStrFormatEnumerator(MVStrFormat sf, ulong startIdx, ulong count)
      {
        m_seq = sf;
        m_current = null;
        m_idx = startIdx;
        m_remaining = count;
        m_enums = null;
      }

      public bool MoveNext()
      {
        if (m_remaining == 0) {
          return false;
        }

        // The child enumerators are created lazily on the first call, starting at the requested
        // start index and covering the same row count.
        if (m_current == null) {
          m_enums = new MVValueSequenceEnumerator[m_seq.m_valSeqs.Length];
          for (int i = 0; i < m_seq.m_valSeqs.Length; ++i) {
            m_enums[i] = m_seq.m_valSeqs[i].GetSubsetEnumerator(m_idx, m_remaining);
          }
        }

        // All child enumerators advance together, so each built id uses row values from the same
        // position.
        foreach (MVValueSequenceEnumerator ien in m_enums) {
          ien.MoveNext();
        }

        m_current = Build();
        // This mirrors GetValue: the id string in string mode, otherwise the fixed value.
        m_currentMV = m_seq.m_cfg.format == MVValueFormat.kString ? (MVValue)new MVString(m_current) : m_seq.m_fixedValue;

        --m_remaining;
        return true;

      }

      /// <summary>
      /// Current value of the enumerator.
      /// </summary>
      /// <remarks>
      /// Is valid if calling MoveNext() just returned true,
      /// or until MoveNext() is called again.
      /// </remarks>
      public MVValue Current
      {
        get { return m_currentMV; }
      }

      public string TrafficId
      {
        get { return m_current; }
      }

      private string Build()
      {
        StringBuilder sb = new StringBuilder();
        sb.Append(m_seq.m_formatPieces[0]);
        for (int i = 0; i < m_seq.m_formatPieces.Length - 1; ++i) {
          sb.Append(FormatValue(m_enums[i].Current, m_seq.m_valSeqs[i].GetConfig(), m_seq.m_formatOptionsPieces == null ? null : m_seq.m_formatOptionsPieces[i]));
          sb.Append(m_seq.m_formatPieces[i + 1]);
        }
        return sb.ToString();
      }
    }

    public void GenerateXML(MVXmlWriter xw, MVXmlSerializationOptions seqOpts)
    {
      // Child elements are written in this order: the fixed value, then any format options, then
      // the value sequences.
      xw.WriteStartElement("strFormat");
      xw.WriteAttributeString("format", GetFormat());

      xw.WriteStartElement("value");
      xw.WriteString(m_fixedValue.Serialize(m_cfg.format));
      xw.WriteEndElement();
      if (m_formatOptionsPieces != null) {
        foreach (MVValueFormatOptions opt in m_formatOptionsPieces) {
          MultiValue.XmlInternals.Generate.GenerateXml(xw, opt);
        }
      }
      foreach (MVValueSequence vSeq in m_valSeqs) {
        MVXml.GenerateXml(xw, vSeq, seqOpts);
      }

      xw.WriteEndElement();
    }

    /// <summary>
    /// Only defined for MVConfig.format being strings for this class.
    /// </summary>
    public ulong GetCountBeforeNextId(ulong start)
    {
      // Starts from the rows remaining, then shrinks to the shortest run of equal values across
      // the input sequences. Example: with 10 rows, start 4, and runs of 3 and 5, the result is 3.
      ulong ret = GetCount() - start;

      foreach (MVValueSequence vSeq in m_valSeqs) {
        ulong curCount = 0;
        // treat as kString if it is a string seq
        if (vSeq is MVStrFormat && vSeq.GetConfig().format == MVValueFormat.kString) {
          curCount = vSeq.GetCountBeforeNextId(start);
        } else {
          MVValue val = vSeq.GetValue(start);
          curCount = vSeq.GetCountInValueRange(start, val, val);
        }

        if (curCount < ret) {
          ret = curCount;
          // One is the smallest possible run at a valid index, so the remaining sequences need not
          // be checked.
          if (ret == 1) {
            return 1;
          }
        }
      }

      return ret;
    }

    public ulong GetCountBeforeValueRange(ulong start, MVValue low, MVValue high)
    {
      if (m_cfg.format == MVValueFormat.kString) {
        throw new NotImplementedException("Not currently supported by kString mode");
      } else {
        // Outside string mode every row holds the fixed value, so either all remaining rows lie
        // outside the range or none do.
        if (m_fixedValue.LessThan(low) || high.LessThan(m_fixedValue)) {
          return GetCount() - start;
        } else {
          return 0;
        }
      }
    }
    public ulong GetCountInValueRange(ulong start, MVValue low, MVValue high)
    {
      if (m_cfg.format == MVValueFormat.kString) {
        if (!low.Equals(high)) {
          throw new NotImplementedException("Not currently supported by kString mode");
        }
        if (!GetValue(start).Equals(low)) {
          return 0;
        }

        return GetCountBeforeNextId(start);
      } else {
        if (m_fixedValue.LessThan(low) || high.LessThan(m_fixedValue)) {
          return 0;
        } else {
          return GetCount() - start;
        }
      }
    }
    public ulong GetCountBeforeNextMVType(ulong start)
    {
      return GetCount() - start;
    }

    public void GetMinMaxValue(ulong start, ulong count, out MVValue min, out MVValue max)
    {
      if (m_cfg.format == MVValueFormat.kString) {
        throw new NotImplementedException("Not currently supported by kString mode");
      } else {
        min = m_fixedValue;
        max = m_fixedValue;
      }
    }
    /// <summary>
    /// Returns a rough approximation of the number of the lowest
    /// bit of change in the provided range.  All bits below this value are guaranteed
    /// to be constant over the given range.  This method may return a value which is
    /// lower than the lowest bit of change.  The comparison between MVTypeInt and MVTypeFloat
    /// is a bit arbitrary: in terms of magnitude 0 refers to [-1,1] irrespective of MVType.
    /// If the returned value is >= the MVConfig Length, the sequence is constant over the given range.
    /// </summary>
    public int GetLowBitOfVariance(ulong start, ulong count)
    {
      if (m_cfg.format == MVValueFormat.kString) {
        throw new NotImplementedException("Not currently supported by kString mode");
      } else {
        return Int32.MaxValue;
      }
    }

    public bool RangeEquals(ulong myStart, MVValueSequence other, ulong otherStart, ulong count)
    {
      if (m_cfg.format == MVValueFormat.kString) {
        MVStrFormat sf = other as MVStrFormat;
        // The structural fast path requires identical config, fixed value, pieces, options and
        // child sequences, and then compares the children range by range. If any check fails, it
        // falls through to comparing the ids row by row.
        if (sf != null && m_cfg.Equals(sf.m_cfg) &&
            m_fixedValue.Equals(sf.m_fixedValue) &&
            m_formatPieces.Length == sf.m_formatPieces.Length &&
            m_valSeqs.Length == sf.m_valSeqs.Length &&
            ((m_formatOptionsPieces == null && sf.m_formatOptionsPieces == null)
            || (m_formatOptionsPieces != null && sf.m_formatOptionsPieces != null))) {
          bool areEqual = true;
          if (m_formatOptionsPieces != null) {
            for (int i = 0; i < m_formatOptionsPieces.Length; ++i) {
              if (!m_formatOptionsPieces[i].Equals(sf.m_formatOptionsPieces[i])) {
                areEqual = false;
                break;
              }
            }
          }

          if (areEqual) {
            for (int i = 0; i < m_formatPieces.Length; ++i) {
              if (m_formatPieces[i] != sf.m_formatPieces[i]) {
                areEqual = false;
                break;
              }
            }
          }

          if (areEqual) {
            for (int i = 0; i < m_valSeqs.Length; ++i) {
              if (!m_valSeqs[i].RangeEquals(myStart, sf.m_valSeqs[i], otherStart, count)) {
                areEqual = false;
                break;
              }
            }
          }

          if (areEqual) {
            return true;
          }
        }

        MVValueSequenceEnumerator e1 = GetSubsetEnumerator(myStart, count);
        MVValueSequenceEnumerator e2 = other.GetSubsetEnumerator(otherStart, count);
        // The loop stops at whichever enumerator ends first, so a shorter other range can still
        // compare as equal.
        while (e1.MoveNext() && e2.MoveNext()) {
          if (!e1.Current.Equals(e2.Current)) {
            return false;
          }
        }

        return true;
      } else {
        // Outside string mode every row equals m_fixedValue, so the other range must also be
        // constant at that value.
        if (!other.GetValue(otherStart).Equals(m_fixedValue)) {
          return false;
        }
        // If our range is the whole sequence then this is a shortcut:
        if (otherStart == 0 && count == other.GetCount()) {
          return other.IsConst();
        }
        // GetCountInValueRange counts the consecutive rows from otherStart that lie within the
        // value range, so at least count of them means the whole range matches.
        return other.GetCountInValueRange(otherStart, m_fixedValue, m_fixedValue) >= count;
      }
    }
    public override bool Equals(Object obj)
    {
      return MVInternalUtils_Equality.Equals(this, obj);
    }
    public override int GetHashCode()
    {
      return MVInternalUtils_Equality.GetHashCode(this);
    }

    /// <summary>
    /// Returns true if the sequence is not in string mode; otherwise returns
    /// true only if all of the input sequences are constant.
    /// </summary>
    public bool IsConst()
    {
      if (GetConfig().format != MVValueFormat.kString) {
        return true;
      }
      return IsValueAndIdConst();
    }
    /// <summary>
    /// Returns true if all of the input sequences are constant.
    /// </summary>
    public bool IsValueAndIdConst()
    {
      foreach (MVValueSequence vSeq in m_valSeqs) {
        if (!vSeq.IsConst()) {
          return false;
        }
      }
      return true;
    }
    public bool IsNondecreasing(ulong start, ulong count)
    {
      if (m_cfg.format == MVValueFormat.kString) {
        throw new NotImplementedException("Not currently supported by kString mode");
      } else {
        return true;
      }
    }
    public MVValueSequence ReverseLens(MVValueSequence childSequence, MVValueSequence childIndexes)
    {
      return childIndexes;
    }
    public MVValueSequence CreateSortedIndex(ulong start, ulong count)
    {
      if (m_cfg.format == MVValueFormat.kString) {
        throw new NotImplementedException("Not currently supported by kString mode");
      } else {
        // Outside string mode all rows are equal, so the identity order from start is already
        // sorted.
        return new MVCounter(new MVInt64(start), new MVInt64(1), count, "", new MVConfig(MVValueFormat.kDecimal, 64));
      }
    }

    public MVValueSequence CreateSortedIndexWithDupStatus(ulong start, ulong count, out MVValueSequence dupStatus)
    {
      MVValueSequence result = CreateSortedIndex(start, count);
      // All rows are equal, as in a counter with a zero step: each row after the first is a duplicate.
      new MVCounter(MVInt32.Zero, MVInt32.Zero, count, "", new MVConfig(MVValueFormat.kDecimal, 32)).CreateSortedIndexWithDupStatus(0, count, out dupStatus);
      return result;
    }
    public bool BinarySearchValueRange(MVValue searchLow, MVValue searchHigh, ulong searchStart, ulong searchCount, out ulong matchStart, out ulong matchCount)
    {
      return MVNotOptimized.BinarySearchValueRange(this, searchLow, searchHigh, searchStart, searchCount, out matchStart, out matchCount);
    }

    /// <summary>
    ///   <para>Returns a sequence y where y[i] is m(GetId(i)).</para>
    /// </summary>
    public MVValueSequence RemapIds(RemapIdsDelegate remapDel)
    {
      MVListBuilder seqBuilder = new MVListBuilder();
      ulong curCount = 0;
      ulong count = GetCount();
      MVValue zero = m_fixedValue.GetZero();
      while (curCount < count) {
        // Each block covers a run of rows sharing one id, so the delegate is called once per run
        // rather than once per row.
        ulong blockCount = GetCountBeforeNextId(curCount);
        string id = GetId(curCount);
        id = remapDel(id);
        seqBuilder.Add(new MVCounter(zero, zero, blockCount, true, id, GetConfig()));
        curCount += blockCount;
      }
      MVValueSequence remap = MVSequenceOptimizer.Optimize(seqBuilder.GetSingle(), false);
      // The remapped ids are attached to a constant counter of the fixed value, so row values stay
      // as they were and only the ids change.
      return new MVIdMap(remap, new MVCounter(m_fixedValue, zero, count, true, "", m_cfg));
    }

    /// <summary>
    /// <para>Returns a sequence y where y[i] is m(GetId(i)).</para>
    /// <para>Rows whose id maps to null keep their original values.</para>
    /// </summary>
    public MVValueSequence RemapIdToValue(RemapIdToValueDelegate remapDel, MVConfig newConfig)
    {
      MVListBuilder seqBuilder = new MVListBuilder();
      ulong curCount = 0;
      ulong count = GetCount();
      // Caches delegate results by id. A null result is cached as well, so repeated ids, including
      // those in separate runs, call the delegate only once.
      Hashtable remappedIDs = new Hashtable();

      while (curCount < count) {
        ulong blockCount = GetCountBeforeNextId(curCount);
        string id = GetId(curCount);
        MVValue newSeq;
        if (remappedIDs.ContainsKey(id)) {
          newSeq = (remappedIDs[id] as MVValue);
        } else {
          newSeq = remapDel(id);
          remappedIDs.Add(id, newSeq);
        }
        if (newSeq == null) {
          // A null mapping keeps this block's own rows by slicing this sequence, so the block
          // length must match blockCount.
          MVValueSequence newSeqTemp = Limit(curCount, blockCount);
          seqBuilder.Add(newSeqTemp);
        } else {
          MVValue zero = newSeq.GetZero();
          seqBuilder.Add(new MVCounter(newSeq, zero, blockCount, true, id, newConfig));
        }
        curCount += blockCount;
      }

      return MVSequenceOptimizer.Optimize(seqBuilder.GetSingle(), false);
    }

    /// <summary>
    /// <para>Returns a sequence y where y[i] is m(GetId(i)), built row by row.</para>
    /// </summary>
    public MVValueSequence RemapIdToValue2(RemapIdToValueDelegate remapDel, MVConfig newConfig)
    {
      MVSequenceBuilder ret = new MVSequenceBuilder(newConfig);
      MVValueSequenceEnumerator e = GetSubsetEnumerator(0, GetCount());
      while (e.MoveNext()) {
        // Calls the delegate for every row, with no run grouping or caching, unlike
        // RemapIdToValue.
        ret.Add(remapDel(e.TrafficId), "");
      }
      return ret.Get();
    }

    /// <summary>
    /// Create a new sequence by remapping all of the sequences within a sequence.
    /// This can be used to remap all the *Proxy sequences to something that will
    /// try to adjust the width and slice them after full precision values have been
    /// determined.
    /// </summary>
    public MVValueSequence RemapSequences(RemapSequencesDelegate remapDel)
    {
      MVValueSequence[] newSeqs = new MVValueSequence[m_valSeqs.Length];
      for (int i = 0; i < m_valSeqs.Length; ++i) {
        newSeqs[i] = remapDel(m_valSeqs[i]);
      }

      // The private constructor shares the arrays without cloning them. This is acceptable because
      // they are never modified after construction.
      return new MVStrFormat(m_formatPieces, m_formatOptionsPieces, newSeqs, m_fixedValue, m_cfg);
    }

    public MVValueSequence RemapSequences(MVRemapSequencesVisitor visitor)
    {
      return MVInternalUtils_Visitor.ProcessVisitor(this, visitor);
    }

    /// <summary>
    /// Returns an equivalent sequence (often one that will behave more optimally in some cases).
    /// </summary>
    public MVValueSequence NormalizeSequence()
    {
      List<string> fmts = new List<string>(m_formatPieces.Length);
      List<MVValueSequence> valSeqs = new List<MVValueSequence>(m_valSeqs.Length);
      List<MVValueFormatOptions> fmtOpts = new List<MVValueFormatOptions>(m_valSeqs.Length);
      bool changed = false;
      bool usedOptions = m_formatOptionsPieces != null;

      fmts.Add(m_formatPieces[0]);
      for (int i = 0; i < m_valSeqs.Length; ++i) {
        MVValueSequence newSeq = m_valSeqs[i].NormalizeSequence();
        // This compares references, so any new object returned by a child counts as a change, even
        // if it is equivalent.
        changed |= (m_valSeqs[i] != newSeq);

        MVStrFormat tmp = newSeq as MVStrFormat;
        // A nested string-mode MVStrFormat is flattened into this one: its first piece joins our
        // current last piece, its middle pieces are added, and its last piece joins our next
        // piece. Example: "a*b" around inner "x*y*z" becomes "ax*y*zb", which has two slots where
        // there was one.
        if (tmp != null && tmp.m_cfg.format == MVValueFormat.kString) {
          fmts[fmts.Count - 1] += tmp.m_formatPieces[0];
          for (int j = 1; j < tmp.m_formatPieces.Length - 1; ++j) {
            fmts.Add(tmp.m_formatPieces[j]);
          }
          fmts.Add(tmp.m_formatPieces[tmp.m_formatPieces.Length - 1] + m_formatPieces[i + 1]);
          valSeqs.AddRange(tmp.m_valSeqs);
          // Nested sequences without options get default options, one per inner value sequence, so
          // fmtOpts stays aligned with valSeqs by index.
          if (tmp.m_formatOptionsPieces == null) {
            for (int j = 0; j < tmp.m_valSeqs.Length; ++j) {
              fmtOpts.Add(new MVValueFormatOptions());
            }
          } else {
            fmtOpts.AddRange(tmp.m_formatOptionsPieces);
            usedOptions = true;
          }
          changed = true;
        } else {
          fmts.Add(m_formatPieces[i + 1]);
          valSeqs.Add(newSeq);
          fmtOpts.Add(m_formatOptionsPieces == null ? new MVValueFormatOptions() : m_formatOptionsPieces[i]);
        }
      }

      if (!changed) {
        return this;
      } else {
        // Options are kept when this instance or some flattened inner sequence supplied them.
        return new MVStrFormat(fmts.ToArray(), usedOptions ? fmtOpts.ToArray() : null, valSeqs.ToArray(), m_fixedValue, m_cfg);
      }
    }

    public MVValueSequence Add(MVValue amount)
    {
      if (m_cfg.format == MVValueFormat.kString) {
        throw new NotImplementedException("Not currently supported by kString mode");
      } else {
        MVValue newVal = m_fixedValue.Add(amount, m_cfg.length);
        return new MVStrFormat(m_formatPieces, m_formatOptionsPieces, m_valSeqs, newVal, m_cfg);
      }
    }

    public MVValueSequence Multiply(ulong amount)
    {
      if (m_cfg.format == MVValueFormat.kString) {
        throw new NotImplementedException("Not currently supported by kString mode");
      } else {
        MVValue newVal = m_fixedValue.Multiply(amount, m_cfg.length);
        return new MVStrFormat(m_formatPieces, m_formatOptionsPieces, m_valSeqs, newVal, m_cfg);
      }
    }

    public MVValueSequence Add(MVValueSequence other)
    {
      if (m_cfg.format == MVValueFormat.kString) {
        throw new NotImplementedException("Not currently supported by kString mode");
      } else {
        if (other.IsConst()) {
          return Add(other.GetValue(0));
        }
      }

      // This is reached only when other is not constant. The row values become other plus the
      // fixed value, and MVIdMap keeps this sequence's ids.
      MVValueSequence newSeq = other.Add(m_fixedValue);
      return new MVIdMap(this, newSeq);
    }

    public MVValueSequence LimitToTop(ulong count)
    {
      return Limit(0, count);
    }
    public MVValueSequence LimitToBottom(ulong start)
    {
      return Limit(start, GetCount() - start);
    }

    public MVValueSequence Limit(ulong start, ulong count)
    {
      MVValueSequence[] newSeqs = new MVValueSequence[m_valSeqs.Length];
      for (int i = 0; i < m_valSeqs.Length; ++i) {
        newSeqs[i] = m_valSeqs[i].Limit(start, count);
      }

      return new MVStrFormat(m_formatPieces, m_formatOptionsPieces, newSeqs, m_fixedValue, m_cfg);
    }

    public MVValueSequence ExtractValues(MVValueSequence indexes)
    {
      return MVInternalUtils_ExtractValues.ExtractValues(this, indexes);
    }

    public MVValueSequence LogicalNot(MVValue other)
    {
      if (m_cfg.format == MVValueFormat.kString) {
        throw new NotImplementedException("Not currently supported by kString mode");
      } else {
        // Logical not on a constant: a zero fixed value becomes `other`, and any nonzero value
        // becomes zero of other's type.
        if (m_fixedValue.IsZero()) {
          return new MVStrFormat(m_formatPieces, m_formatOptionsPieces, m_valSeqs, other, m_cfg);
        } else {
          return new MVStrFormat(m_formatPieces, m_formatOptionsPieces, m_valSeqs, other.GetZero(), m_cfg);
        }
      }
    }

    public MVValueSequence ReverseOrder()
    {
      MVValueSequence[] newSeqs = new MVValueSequence[m_valSeqs.Length];
      for (int i = 0; i < m_valSeqs.Length; ++i) {
        newSeqs[i] = m_valSeqs[i].ReverseOrder();
      }

      return new MVStrFormat(m_formatPieces, m_formatOptionsPieces, newSeqs, m_fixedValue, m_cfg);
    }

    public MVValueSequence ConvertValueType(ValueTypeConvertDelegate convertDel, MVConfig newConfig)
    {
      if (m_cfg.format == MVValueFormat.kString) {
        throw new NotImplementedException("Not currently supported by kString mode");
      } else {
        MVValue newVal = convertDel == null ? m_fixedValue : convertDel(m_fixedValue);
        return new MVStrFormat(m_formatPieces, m_formatOptionsPieces, m_valSeqs, newVal, newConfig);
      }
    }

    public MVValueSequence Negate()
    {
      if (m_cfg.format == MVValueFormat.kString) {
        throw new NotImplementedException("Not currently supported by kString mode");
      } else {
        MVValue newVal = m_fixedValue.Negate(m_cfg.length);
        return new MVStrFormat(m_formatPieces, m_formatOptionsPieces, m_valSeqs, newVal, m_cfg);
      }
    }

    public MVValueSequence Subtract(MVValueSequence other)
    {
      if (m_cfg.format == MVValueFormat.kString) {
        throw new NotImplementedException("Not currently supported by kString mode");
      } else {
        if (other.IsConst()) {
          MVValue newVal = m_fixedValue.Subtract(other.GetValue(0), m_cfg.length);
          return new MVStrFormat(m_formatPieces, m_formatOptionsPieces, m_valSeqs, newVal, m_cfg);
        }
      }

      // For a non-constant other, the row values become the fixed value minus other, and this
      // sequence's ids are not carried over.
      return other.Negate().Add(m_fixedValue);
    }
  }
}
