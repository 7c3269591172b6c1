/// <summary>
/// Sends an SNMP GetRequest over UDP and parses the reply into a dictionary of dotted OID to string
/// value. The request is built by hand in BER: each OID becomes a varbind with a NULL value,
/// wrapped in a PDU and then a message with version 1 (SNMPv2c) and the community string. The reply
/// is not walked as a tree. Parse steps through its TLVs, entering sequences and the response PDU,
/// and reads each OID TLV together with the value TLV that follows it.
/// </summary>
internal static class Snmp
{
    /// <summary>
    /// BER definite length: one byte below 128, else 0x82 and two big-endian bytes, e.g. 300 gives
    /// 82 01 2C.
    /// </summary>
    static byte[] Length(int n) { return n < 128 ? new[] { (byte)n } : new[] { (byte)0x82, (byte)(n >> 8), (byte)n }; }
    static byte[] Tlv(byte t, byte[] v)
    {
        var l = new System.Collections.Generic.List<byte> { t };
        l.AddRange(Length(v.Length));
        l.AddRange(v);
        return l.ToArray();
    }
    /// <summary>
    /// The first two arcs share one byte as 40*a+b. Each later arc is base-128 with the high bit
    /// set on all but its last byte. The stack is filled low group first, so enumerating it yields
    /// high first, e.g. 311 gives 82 37.
    /// </summary>
    static byte[] Oid(string s)
    {
        var p = System.Array.ConvertAll(s.Split('.'), int.Parse);
        var b = new System.Collections.Generic.List<byte> { (byte)(p[0] * 40 + p[1]) };
        for (int i = 2; i < p.Length; i++)
        {
            var st = new System.Collections.Generic.Stack<byte>();
            int x = p[i]; st.Push((byte)(x & 0x7F));
            while ((x >>= 7) > 0) st.Push((byte)((x & 0x7F) | 0x80));
            b.AddRange(st);
        }
        return Tlv(6, b.ToArray());
    }
    static byte[] Concat(params byte[][] a)
    {
        var l = new System.Collections.Generic.List<byte>();
        foreach (var x in a) l.AddRange(x);
        return l.ToArray();
    }
    static byte[] Sequence(params byte[][] a) { return Tlv(0x30, Concat(a)); }

    public static System.Collections.Generic.Dictionary<string, string> Get(string ip, string[] oids, string community, int timeout)
    {
        var vars = new System.Collections.Generic.List<byte>();
        foreach (var o in oids) vars.AddRange(Sequence(Oid(o), new byte[] { 5, 0 }));
        // Tag 0xA0 is GetRequest, with request-id 1, error-status 0 and error-index 0.
        var pdu = Tlv(0xA0, Concat(Tlv(2, new byte[] { 1 }), Tlv(2, new byte[] { 0 }), Tlv(2, new byte[] { 0 }), Tlv(0x30, vars.ToArray())));
        var packet = Sequence(Tlv(2, new byte[] { 1 }), Tlv(4, System.Text.Encoding.ASCII.GetBytes(community)), pdu);
        using (var u = new System.Net.Sockets.UdpClient())
        {
            // Receive throws a SocketException once this many milliseconds pass without a reply.
            u.Client.ReceiveTimeout = timeout;
            u.Connect(ip, 161);
            u.Send(packet, packet.Length);
            System.Net.IPEndPoint e = null;
            return Parse(u.Receive(ref e));
        }
    }
    /// <summary>
    /// Returns -1 when the index is outside the buffer, or a long form claims more than 4 bytes or
    /// more than remain. A four-byte value with its top bit set also comes out negative, which
    /// callers reject.
    /// </summary>
    static int ReadLength(byte[] b, ref int i)
    {
        if (i < 0 || i >= b.Length) return -1;
        int n = b[i++];
        if ((n & 0x80) == 0) return n;
        int k = n & 0x7F; n = 0;
        if (k > 4 || k > b.Length - i) return -1;
        for (; k-- > 0; ) n = (n << 8) | b[i++];
        return n;
    }
    /// <summary>
    /// Reverses Oid: 0x2B splits into 1.3, and each arc gathers 7 bits per byte until a byte
    /// without 0x80 or the end of the span.
    /// </summary>
    static string ReadOid(byte[] b, ref int i, int l)
    {
        int e = i + l;
        if (l <= 0) return "";
        int f = b[i++];
        var p = new System.Collections.Generic.List<int> { f / 40, f % 40 };
        while (i < e)
        {
            int v = 0, x;
            do { x = b[i++]; v = (v << 7) | (x & 0x7F); } while ((x & 0x80) > 0 && i < e);
            p.Add(v);
        }
        return string.Join(".", p);
    }
    static System.Collections.Generic.Dictionary<string, string> Parse(byte[] b)
    {
        var r = new System.Collections.Generic.Dictionary<string, string>();
        int i = 0;
        // Stops once fewer than three bytes remain.
        while (i < b.Length - 2)
        {
            byte t = b[i++];
            int l;
            try { l = ReadLength(b, ref i); } catch { break; }
            // A length that runs past the buffer ends parsing, keeping the entries collected so
            // far.
            if (l < 0 || l > b.Length - i) break;
            if (t == 6)
            {
                string o = ReadOid(b, ref i, l);
                if (i >= b.Length) break;
                byte g = b[i++]; int lg = ReadLength(b, ref i);
                if (lg < 0 || lg > b.Length - i) break;
                string s = "";
                // OCTET STRING is read as UTF-8 with NUL padding trimmed. For Integer bytes FF 38,
                // n starts at -1 and ends at -200.
                if (g == 4) s = System.Text.Encoding.UTF8.GetString(b, i, lg).Trim('\0');
                else if (g == 2 || g == 0x41 || g == 0x42 || g == 0x43)
                {
                    // Integer is signed two's complement, so a leading bit set starts from -1;
                    // Counter32, Gauge32 and TimeTicks are unsigned big-endian; other types stay "".
                    long n = g == 2 && lg > 0 && b[i] >= 0x80 ? -1 : 0; for (int k = 0; k < lg; k++) n = (n << 8) | b[i + k]; s = n.ToString();
                }
                // Advancing past the value resumes at the next varbind; a repeated OID overwrites
                // its earlier entry.
                r[o] = s; i += lg;
            }
            else if (t == 0x30 || t == 0xA2) continue;
            else i += l;
        }
        return r;
    }
}
