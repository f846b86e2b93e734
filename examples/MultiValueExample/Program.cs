/*
 * Exercises the value library in three steps. First it auto-detects a format and length for each
 * sample string and prints the parsed value in that format. Then it builds a sequence from a
 * counter and an array sharing one 32-bit IPv4 config. Last, it round-trips the sequence through
 * XML and compares the read-back values with the original.
 */
using System;
using MultiValue;

// Parses a few values, builds a sequence from them, writes it to XML, reads it back and prints both.
class Program
{
    static void Main()
    {
        foreach (string text in new[] { "10.0.0.1", "00:11:22:33:44:55", "0x1f", "42" })
        {
            MVConfig cfg = MVValueParse.AutoDetectConfig(text);
            Console.WriteLine(text + " -> " + cfg.format + "/" + cfg.length + " " + MVValueParse.ParseValue(text).Format(cfg.format));
        }

        MVConfig ipv4 = new MVConfig(MVValueFormat.kIPv4, 32);
        MVListBuilder lb = new MVListBuilder();
        lb.Add(new MVCounter(MVValueParse.ParseValue("10.0.0.1"), MVValueParse.ParseValue("0.0.0.2"), 3, "hosts", ipv4));
        lb.Add(new MVArray(MVValueParse.ParseValue("192.168.1.1"), "gateway", ipv4));
        MVValueSequence seq = lb.Get();
        Console.WriteLine("sequence: " + Show(seq));

        string xml = MVXml.GenerateXml(seq);
        Console.WriteLine("xml: " + xml);

        MVValueSequence back = MVXml.ParseMultiValue(xml);
        Console.WriteLine("read back: " + Show(back));
        // RangeEquals compares back from index 0 against all GetCount() items of seq, starting at
        // its index 0.
        Console.WriteLine("equal: " + back.RangeEquals(0, seq, 0, seq.GetCount()));
    }

    static string Show(MVValueSequence seq)
    {
        string text = "";
        MVValueSequenceEnumerator e = seq.GetSubsetEnumerator(0, seq.GetCount());
        while (e.MoveNext())
            text += e.Current.Format(seq.GetConfig().format) + "(" + e.TrafficId + ") ";
        return text.TrimEnd();
    }
}
