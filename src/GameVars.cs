/*
 * Keeps a static, per-user key-value store as a file of concatenated compressed JSON blocks. Init
 * sets the file path once and loads it. LoadFromBuffer decompresses one block at a time into a
 * shared buffer, parses it into a Hashtable, hashes it with MD5 and keeps its compressed bytes.
 * Update rebuilds the block list from references and base64 blocks and rewrites the file from
 * those bytes. Hash joins the block hashes, and GetObject searches the blocks in order.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;

public class GameVars
{
	private struct VarBlock
	{
		public Hashtable data;
		public string hash;
		public byte[] bytes;
	}

	/// <summary>
	/// Every decompressed block must fit in this one shared 65535-byte buffer, which is reused for
	/// each block.
	/// </summary>
	private static readonly int BUFFER_SIZE = 65535;

	private static string msUserId = null;
	private static string msFilePath = null;
	private static List<VarBlock> msData = new List<VarBlock>();
	private static byte[] msZipBuffer = new byte[BUFFER_SIZE];

	// MD5 hasher for signatures
	private static MD5Managed md5 = new MD5Managed();

	/// <summary>
	/// Gives the block hashes joined by commas in block order. For blocks hashed a and b it returns
	/// "a,b", and an empty string when there are no blocks.
	/// </summary>
	public static string Hash
	{
		get
		{
			StringBuilder builder = new StringBuilder();
			for(int i = 0; i < msData.Count; ++i)
			{
				if(i != 0)
					builder.Append(",");

				builder.Append(msData[i].hash);
			}
			return builder.ToString();
		}
	}

	/// <summary>
	/// Returns null when decompression yields nothing or the JSON is not an object, and DoLoad
	/// stops reading blocks there. The hash is the lowercase hex MD5 of the decompressed JSON
	/// bytes.
	/// </summary>
	private static Hashtable LoadFromBuffer(byte[] buffer, ref int dataOffset, out string hashStr, out byte[] binData)
	{
		int initialOffset = dataOffset;

		hashStr = null;
		binData = null;

		// Decompress takes dataOffset by ref, and binLength below is its value after the call
		// minus the start, so the call must leave dataOffset past the block it consumed.
		int decompressedBytes = CLZF2.Decompress(msZipBuffer, buffer, ref dataOffset);
		if(decompressedBytes <= 0)
			return null;

		// Retrieve the JSON
		char[] charBuffer = System.Text.Encoding.UTF8.GetChars(msZipBuffer, 0, decompressedBytes);

		Hashtable data = MicroJSON.jsonDecode(charBuffer) as Hashtable;
		if(data == null)
			return null;

		byte[] hashBytes = md5.ComputeHash(msZipBuffer, 0, decompressedBytes);
		string hash = string.Empty;

		foreach(byte b in hashBytes)
		{
			hash += String.Format("{0:x2}", b);
		}

		hashStr = hash;

		int binLength = dataOffset - initialOffset;
		// The input array is reused only when one block fills it exactly, for example a 120-byte
		// array decoded from a single base64 entry. A block starting at offset 120 of a longer
		// file is copied into its own array.
		if(initialOffset == 0 && buffer.Length == binLength)
		{
			binData = buffer;
		}
		else
		{
			binData = new byte[binLength];
			Buffer.BlockCopy(buffer, initialOffset, binData, 0, binLength);
		}

		return data;
	}

	/// <summary>
	/// The list is cleared first, so a missing file leaves the store empty. If an exception occurs,
	/// blocks parsed before it stay in msData while the method returns false.
	/// </summary>
	private static bool DoLoad()
	{
		msData.Clear();

		if(msFilePath == null || File.Exists(msFilePath) == false)
			return false;

		try
		{
			byte[] buffer = File.ReadAllBytes(msFilePath);
			Hashtable data = null;
			string hash;
			byte[] bytes;

			int dataOffset = 0;
			while((data = LoadFromBuffer(buffer, ref dataOffset, out hash, out bytes)) != null)
			{
				msData.Add(new VarBlock() { data = data, hash = hash, bytes = bytes });
			}
		}
		catch (System.Exception e)
		{
			Fabric.Crashlytics.Crashlytics.RecordCustomException("LoadGameVars", e.Message, e.StackTrace);
			Debug.LogException (e);
			return false;
		}

		return true;
	}

	// Initialize the GameVars. This should be called before accessing Hash,
	// Update or GetObject. Later calls to Init will be discarded. First call
	// will result in reading the Key Value storage from disk.
	public static void Init(string userId)
	{
		// Only the first call with a non-null id takes effect, even if that call fails to load.
		if(msUserId != null)
			return; 

		msUserId = userId;

		try
		{
			string path = BundleVersionBindings.FilesDir;

			msFilePath = Path.Combine(path, userId + ".vars");

			DoLoad();
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
			Fabric.Crashlytics.Crashlytics.RecordCustomException("InitGameVars", e.Message, e.StackTrace);
		}
	}

	// Update with a comma separated list of block references and/or base64
	// encoded blocks. A reference '@n' retains the block at index n already
	// in memory, an empty entry retains the block at its own position. Blocks
	// not listed are discarded and the resulting list is written to disk.
	public static bool Update(string dataStr)
	{
		if (dataStr == null)
			return false;

		try
		{
			List<VarBlock> newData = new List<VarBlock>();
			// For "@2,,X" at position 0, block 2 is kept. The empty entry at position 1 keeps
			// block 1, and X is base64-decoded into a new block. A lone "@" also keeps the block
			// at its own position. References out of range are logged and dropped. Bad base64 or a
			// bad number throws and aborts the whole update.
			if(dataStr.Length > 0)
			{
				string[] blockRefs = dataStr.Split(new char[]{','});

				for(int i = 0; i < blockRefs.Length; ++i)
				{
					string blockRef = blockRefs[i];
					if(string.IsNullOrEmpty(blockRef) || blockRef[0] == '@')
					{
						int blockIndex = i;
						if(blockRef.Length > 1)
							blockIndex = Convert.ToInt32(blockRef.Substring(1));

						if(blockIndex >= 0 && blockIndex < msData.Count)
						{
							newData.Add(msData[blockIndex]);
						}
						else
						{
							Debug.LogError("[GameVars] Referenced block out of index");
						}
					}
					else
					{
						byte[] binBlock = Convert.FromBase64String(blockRef);
						byte[] blockData;
						string blockHash;
						int dataOffset = 0;


						Hashtable blockDecoded = LoadFromBuffer(binBlock, ref dataOffset, out blockHash, out blockData);
						if(blockDecoded != null)
						{
							newData.Add(new VarBlock() { data = blockDecoded, hash = blockHash, bytes = blockData });
						}
					}
				}
			}

			// The file is recreated and rewritten from each block's raw compressed bytes, so
			// DoLoad reads back the same blocks. An empty dataStr leaves no blocks and an empty
			// file.
			msData = newData;

			using(FileStream file = new FileStream(msFilePath, FileMode.Create))
			{
				for(int i = 0; i < msData.Count; ++i)
				{
					byte[] bytes = msData[i].bytes;
					file.Write(bytes, 0, bytes.Length);
				}

				file.Close();
			}

			return true;
		}
		catch (System.Exception e)
		{
			Debug.LogException (e);
			Fabric.Crashlytics.Crashlytics.RecordCustomException ("UpdateGameVars", e.Message, e.StackTrace);
			return false;
		}
			
	}

	// GetObject
	//    Gets hash key value from the VarBlock Dictionaries.
	public static object GetObject(string key)
	{
		// Blocks are searched in list order and the first block containing the key wins, so
		// earlier blocks shadow later ones.
		for (int i = 0; i < msData.Count; ++i) 
		{
			Hashtable data = msData[i].data;

			if (data != null && data.ContainsKey(key))
				return data[key];
		}

		return null;
	}

	// GetString
	public static string GetString(string key, string defaultValue = null)
	{
		// A missing key or a non-string value returns defaultValue.
		string result = GetObject(key) as string;

		if (result == null)
			return defaultValue;

		return result;
	}
}
