// Stand-in for CLZF2 (the public LZF compressor the game used): real LZF compression in the liblzf
// format, plus the block framing that GameVars reads its remote-config file in.
using System;

/// <summary>
/// LZF data (liblzf format) is a sequence of items, each starting with a control byte c:
/// <list type="bullet">
/// <item>c &lt; 32: a literal run, the next c + 1 bytes are copied as they are;</item>
/// <item>otherwise a back reference: length field L = c &gt;&gt; 5 (when L is 7, the next byte is
/// added to it), then one byte that with the low 5 bits of c gives the distance
/// D = ((c &amp; 31) &lt;&lt; 8 | byte) + 1; L + 2 bytes are copied from D bytes back in the
/// output (the copy may overlap what it writes).</item>
/// </list>
///
/// Framing of Decompress(output, input, ref offset), which GameVars.cs calls on a file of several
/// blocks: GameVars keeps each block's bytes exactly as received and writes the blocks one after
/// another, so each block must carry its own length; it decompresses into one 65535-byte buffer
/// and stops at a result &lt;= 0. That is the block format of liblzf's "lzf" tool, whose block size
/// is 65535 too, and it is what this reads. Every block starts with 'Z' 'V' and a type byte
/// (numbers are big-endian 16-bit):
/// <list type="bullet">
/// <item>type 0, stored: 'Z' 'V' 0, length, then length bytes as they are;</item>
/// <item>type 1, compressed: 'Z' 'V' 1, compressed length, uncompressed length, then that many
/// bytes of LZF data.</item>
/// </list>
/// To produce a remote-config file: take the UTF-8 bytes of one JSON object (at most 65535 bytes),
/// c = CLZF2.Compress(bytes); write 'Z','V',1, c.Length, bytes.Length, c (or a type 0 block when c
/// is not shorter); write the blocks one after another into "&lt;userId&gt;.vars", or base64 each
/// block for GameVars.Update (comma-separated).
/// </summary>
public static class CLZF2
{
  const int kHashLog = 14;
  const int kMaxLiteral = 32;      // a literal run holds 1..32 bytes (control byte 0..31)
  const int kMaxDistance = 8192;   // 13 bits of distance, stored minus one
  const int kMaxMatch = 7 + 255 + 2;
  const int kInvalid = -1;
  const int kTooSmall = -2;

  /// <summary>Compresses to raw LZF data (no framing). An empty input gives an empty array.</summary>
  public static byte[] Compress(byte[] inputBytes)
  {
    if (inputBytes == null) throw new ArgumentNullException("inputBytes");
    // worst case: all literals, one control byte for every 32 of them
    var output = new byte[inputBytes.Length + inputBytes.Length / kMaxLiteral + 16];
    int n = LzfCompress(inputBytes, inputBytes.Length, output);
    var result = new byte[n];
    Buffer.BlockCopy(output, 0, result, 0, n);
    return result;
  }

  /// <summary>Decompresses raw LZF data (no framing); null if the data is not valid LZF.</summary>
  public static byte[] Decompress(byte[] inputBytes)
  {
    if (inputBytes == null) throw new ArgumentNullException("inputBytes");
    int size = DecodedLength(inputBytes, 0, inputBytes.Length);
    if (size < 0) return null;
    var output = new byte[size];
    if (LzfDecompress(inputBytes, 0, inputBytes.Length, output) != size) return null;
    return output;
  }

  /// <summary>
  /// Reads the block at offset (framing above) into output and moves offset past it. Returns the
  /// number of bytes written; 0 at the end of input; -1, offset unchanged, for a block that is not
  /// valid (bad magic or type, cut short, bad LZF data, or larger than output).
  /// </summary>
  public static int Decompress(byte[] output, byte[] input, ref int offset)
  {
    if (output == null) throw new ArgumentNullException("output");
    if (input == null) throw new ArgumentNullException("input");
    int p = offset;
    if (p < 0) return kInvalid;
    if (p >= input.Length) return 0;
    int left = input.Length - p;
    if (left < 3 || input[p] != 'Z' || input[p + 1] != 'V') return kInvalid;
    if (input[p + 2] == 0)
    {
      if (left < 5) return kInvalid;
      int length = (input[p + 3] << 8) | input[p + 4];
      if (left - 5 < length || length > output.Length) return kInvalid;
      Buffer.BlockCopy(input, p + 5, output, 0, length);
      offset = p + 5 + length;
      return length;
    }
    if (input[p + 2] == 1)
    {
      if (left < 7) return kInvalid;
      int compressed = (input[p + 3] << 8) | input[p + 4];
      int uncompressed = (input[p + 5] << 8) | input[p + 6];
      if (left - 7 < compressed || uncompressed > output.Length) return kInvalid;
      if (LzfDecompress(input, p + 7, compressed, output) != uncompressed) return kInvalid;
      offset = p + 7 + compressed;
      return uncompressed;
    }
    return kInvalid;
  }

  static int Hash(byte[] data, int i)
  {
    uint v = (uint)(data[i] << 16 | data[i + 1] << 8 | data[i + 2]);
    return (int)((v * 2654435761u) >> (32 - kHashLog));
  }

  // Greedy LZF: a table remembers the last position of each 3-byte sequence (by hash); a match
  // within reach is extended as far as it goes, everything else goes into literal runs.
  static int LzfCompress(byte[] input, int length, byte[] output)
  {
    var table = new int[1 << kHashLog]; // position + 1, 0 = none
    int ip = 0;
    int op = 0;
    int litCtrl = op++; // control byte of the literal run being written
    int lit = 0;
    while (ip < length)
    {
      if (ip + 2 < length)
      {
        int h = Hash(input, ip);
        int r = table[h] - 1;
        table[h] = ip + 1;
        int distance = ip - r - 1;
        if (r >= 0 && distance < kMaxDistance
          && input[r] == input[ip] && input[r + 1] == input[ip + 1] && input[r + 2] == input[ip + 2])
        {
          int max = Math.Min(kMaxMatch, length - ip);
          int len = 3;
          while (len < max && input[r + len] == input[ip + len]) len++;
          if (lit > 0) output[litCtrl] = (byte)(lit - 1);
          else op = litCtrl; // no literals before the match: drop the reserved control byte
          int l = len - 2;
          if (l < 7)
          {
            output[op++] = (byte)((l << 5) | (distance >> 8));
          }
          else
          {
            output[op++] = (byte)((7 << 5) | (distance >> 8));
            output[op++] = (byte)(l - 7);
          }
          output[op++] = (byte)distance;
          int end = ip + len;
          for (int q = ip + 1; q < end && q + 2 < length; q++) table[Hash(input, q)] = q + 1;
          ip = end;
          litCtrl = op++;
          lit = 0;
          continue;
        }
      }
      output[op++] = input[ip++];
      if (++lit == kMaxLiteral)
      {
        output[litCtrl] = kMaxLiteral - 1;
        litCtrl = op++;
        lit = 0;
      }
    }
    if (lit > 0) output[litCtrl] = (byte)(lit - 1);
    else op = litCtrl;
    return op;
  }

  // Bytes written, or kInvalid / kTooSmall.
  static int LzfDecompress(byte[] input, int start, int count, byte[] output)
  {
    int ip = start;
    int end = start + count;
    int op = 0;
    while (ip < end)
    {
      int c = input[ip++];
      if (c < 32)
      {
        int n = c + 1;
        if (end - ip < n) return kInvalid;
        if (output.Length - op < n) return kTooSmall;
        Buffer.BlockCopy(input, ip, output, op, n);
        ip += n;
        op += n;
      }
      else
      {
        int len = c >> 5;
        if (len == 7)
        {
          if (ip >= end) return kInvalid;
          len += input[ip++];
        }
        if (ip >= end) return kInvalid;
        int r = op - (((c & 31) << 8) | input[ip++]) - 1;
        len += 2;
        if (r < 0) return kInvalid;
        if (output.Length - op < len) return kTooSmall;
        for (int i = 0; i < len; i++) output[op++] = output[r++];
      }
    }
    return op;
  }

  // The size LzfDecompress will write, or kInvalid.
  static int DecodedLength(byte[] input, int start, int count)
  {
    int ip = start;
    int end = start + count;
    long op = 0;
    while (ip < end)
    {
      int c = input[ip++];
      if (c < 32)
      {
        int n = c + 1;
        if (end - ip < n) return kInvalid;
        ip += n;
        op += n;
      }
      else
      {
        int len = c >> 5;
        if (len == 7)
        {
          if (ip >= end) return kInvalid;
          len += input[ip++];
        }
        if (ip >= end) return kInvalid;
        long r = op - (((c & 31) << 8) | input[ip++]) - 1;
        if (r < 0) return kInvalid;
        op += len + 2;
      }
      if (op > Array.MaxLength) return kInvalid;
    }
    return (int)op;
  }
}
