/*
 * Declares the data-contract types that are read from and written to JSON for character, map,
 * garden and server API data. JsonClass turns such objects into UTF-8 JSON bytes with
 * DataContractJsonSerializer and back again. It also wraps byte arrays in GZip and strings in GZip
 * plus Base64. ZipAndBase64 and Base64AndUnZip form a round trip: UTF-8 bytes are compressed and
 * then Base64 encoded, and the reverse undoes each step in the opposite order.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

using System.Collections.Generic;
using System.IO;
using System.Text;

using System.IO.Compression;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace VelroRa
{
	[DataContract]
	public class VoxelCharacterData
	{
		public VoxelCharacterData()
		{
		}

		[DataMember]
		public int DId
		{ get; set; }

		[DataMember]
		public string CHId
		{
			get;
			set;
		}

		/// <summary>
		/// A field rather than a property, but it is still serialized because it carries
		/// DataMember.
		/// </summary>
		[DataMember]
		public List<VoxelFunctionBlockData> fb;

		[DataMember]
		public byte[] Data1
		{
			get;
			set;
		}

		[DataMember]
		public byte[] Data2
		{
			get;
			set;
		}

		[DataMember]
		public byte[] Data3
		{
			get;
			set;
		}

		[DataMember]
		public byte[] UPal
		{ get; set; }

		[DataMember]
		public int version
		{
			get;
			set;
		}
	}

	[DataContract]
	public class VoxelFunctionBlockData
	{
		[DataMember]
		public int no;

		[DataMember]
		public int parent;

		[DataMember]
		public int x;

		[DataMember]
		public int y;

		[DataMember]
		public int z;

		[DataMember]
		public byte d;

		[DataMember]
		public int func;

		[DataMember]
		public string param;

		[DataMember]
		public string param2;
	}

	[DataContract]
	public class ServerResultGetData
	{
		[DataMember]
		public string result;

		[DataMember]
		public string message;

		[DataMember]
		public ServerResultGetDataSub data;
	}

	[DataContract]
	public class ServerResultGetDataSub
	{
		[DataMember]
		public int uid;

		[DataMember]
		public string name;

		[DataMember]
		public string jdat;
	}

	public class ServerResultStrings
	{
		[DataMember]
		public string result;

		[DataMember]
		public string message;

		[DataMember]
		public string data;
	}

	[DataContract]
	public class FloorMapData
	{
		[DataMember]
		public int floorWidth;

		[DataMember]
		public int floorHeight;

		[DataMember]
		public int floorOffsetWidth;

		[DataMember]
		public int floorOffsetHeight;

		[DataMember]
		public byte[] surfaceData;

		/// <summary>
		/// Signed bytes, so entries can hold negative values from -128 to 127.
		/// </summary>
		[DataMember]
		public sbyte[] levelData;

		[DataMember]
		public byte[] objectData;

		[DataMember]
		public string parameter;
	}

	[DataContract]
	public class ApiAuthResult
	{
		[DataMember]
		public int stat;

		[DataMember]
		public int uid;

		[DataMember]
		public string sid;

		[DataMember]
		public string cid;
	}

	[DataContract]
	public class ApiGachaResult
	{
		[DataMember]
		public int stat;

		[DataMember]
		public int coin;
		[DataMember]
		public int cno;
		[DataMember]
		public string cname;
		[DataMember]
		public int num;
		[DataMember]
		public int listNo;
	}

	[DataContract]
	public class APIShopList
	{
		[DataMember]
		public int stat
		{ get; set; }

		[DataMember]
		public int coin
		{ get; set; }

		[DataMember]
		public List<APIShopListShop> shops;
	}

	[DataContract]
	public class APIShopListShop
	{
		[DataMember]
		public int sno;

		[DataMember]
		public int price;

		[DataMember]
		public int opdate;

		[DataMember]
		public int cldate;

		[DataMember]
		public string bnr;

		[DataMember]
		public int num;
	}

	[DataContract]
	public class APIShopInfoList
	{
		[DataMember]
		public int stat
		{ get; set; }

		[DataMember]
		public int coin
		{ get; set; }

		[DataMember]
		public int price
		{ get; set; }

		[DataMember]
		public int opdate;

		[DataMember]
		public int cldate;

		[DataMember]
		public string bnr;

		[DataMember]
		public List<APIShopItemList> items;
	}

	[DataContract]
	public class APIShopItemList
	{
		[DataMember]
		public int cno;

		[DataMember]
		public string cname;

		[DataMember]
		public int num;

		[DataMember]
		public int listno;
	}

	[DataContract]
	public class APICoin
	{
		[DataMember]
		public int stat
		{ get; set; }

		[DataMember]
		public int coin
		{ get; set; }
	}

	[DataContract]
	public class APIBattleField
	{
		[DataMember]
		public int stat
		{ get; set; }

		[DataMember]
		public string cid
		{ get; set; }

		[DataMember]
		public int coin
		{ get; set; }

		[DataMember]
		public int dat_ver
		{ get; set; }

		[DataMember]
		public string name
		{
			get;
			set;
		}

		[DataMember]
		public string[] team_dat
		{ get; set; }
	}

	[DataContract]
	public class APILoadResult
	{
		[DataMember]
		public int stat
		{ get; set; }

		[DataMember]
		public int coin
		{ get; set; }

		[DataMember]
		public APILoadData[] datum
		{ get; set; }
	}

	[DataContract]
	public class APILoadData
	{
		[DataMember]
		public int did
		{ get; set; }

		[DataMember]
		public int flag
		{ get; set; }

		[DataMember]
		public string name
		{
			get;
			set;
		}

		[DataMember]
		public string dat
		{ get; set; }
	}

	[DataContract]
	public class APISaveResult
	{
		[DataMember]
		public int stat
		{ get; set; }

		[DataMember]
		public int price
		{ get; set; }

		[DataMember]
		public int coin
		{ get; set; }
	}

	[DataContract]
	public class APIHartsResult
	{
		[DataMember]
		public int stat
		{ get; set; }

		[DataMember]
		public string[] hearts
		{ get; set; }
	}

	[DataContract]
	public class GardenSaveData
	{
		/// <summary>
		/// Parallel lists: entries at the same index across fileno, positions, angles and stays
		/// describe one item.
		/// </summary>
		[DataMember]
		public List<int> fileno;

		[DataMember]
		public List<Vector3> positions;

		[DataMember]
		public List<float> angles;

		[DataMember]
		public List<bool> stays;
	}

	[DataContract]
	public class GardenServerData
	{
		/// <summary>
		/// Parallel lists in the same way as GardenSaveData, with assetNo in place of fileno.
		/// </summary>
		[DataMember]
		public List<int> assetNo;

		[DataMember]
		public List<Vector3> positions;

		[DataMember]
		public List<float> angles;

		[DataMember]
		public List<bool> stays;

		[DataMember]
		public List<string> asset;	// for separate asset data

		[DataMember]
		public Vector3 camPos;

		[DataMember]
		public float camAngX;

		[DataMember]
		public float camAngZ;

		[DataMember]
		public float camDistance;

		[DataMember]
		public byte[] mapData;
	}

	[DataContract]
	public class APIGardenLoadResult
	{
		[DataMember]
		public int stat
		{ get; set; }

		[DataMember]
		public string cid
		{ get; set; }

		[DataMember]
		public string name
		{
			get;
			set;
		}

		[DataMember]
		public int dat_ver
		{ get; set; }

		[DataMember]
		public string dat
		{ get; set; }
	}

	public class JsonClass
	{
		/// <summary>
		/// GZip-compresses a byte array in memory.
		/// </summary>
		public static byte[] ZipData(byte[] dat)
		{
			byte[] comdata = null;
			using (MemoryStream ms = new MemoryStream())
			{
				using (GZipStream ds = new GZipStream(ms, CompressionMode.Compress))
				{
					ds.Write(dat, 0, dat.Length);
					// Closing the GZip stream flushes the compressed data and trailer into ms
					// before ToArray reads it; reading first would give incomplete output.
					ds.Close();
					comdata = ms.ToArray();
				}
			}
			return comdata;
		}

		public static byte[] UnzipData(byte[] dat)
		{
			byte[] rdata = null;

			// The input buffer is wrapped read-only, so decompression never writes to dat.
			using (MemoryStream ms = new MemoryStream(dat, false))
			{
				using (GZipStream ds = new GZipStream(ms, CompressionMode.Decompress))
				{
					using (MemoryStream msOut = new MemoryStream())
					{
						// Copies the decompressed bytes one at a time until ReadByte returns -1 at
						// end of stream.
						int r = ds.ReadByte();
						while (r != -1)
						{
							msOut.WriteByte((byte)r);
							r = ds.ReadByte();
						}
						msOut.Close();

						// ToArray still works on a MemoryStream after Close, so calling it here is
						// valid.
						rdata = msOut.ToArray();
						ds.Close();
					}
				}
			}

			return rdata;
		}

		public static string ZipAndBase64(string dat)
		{
			// String to UTF-8 bytes, then GZip, then Base64 text.
			return Convert.ToBase64String(ZipData(Encoding.UTF8.GetBytes(dat)));
		}

		public static string Base64AndUnZip(string zip)
		{
			// Reverses ZipAndBase64: Base64 decode, then GZip decompress, then decode as UTF-8.
			return Encoding.UTF8.GetString(UnzipData(Convert.FromBase64String(zip)));
		}

		public static byte[] ToJson<T>(T charData)
		{
			byte[] res = null;

			DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings();
			// Makes dictionaries serialize as plain JSON objects instead of arrays of key/value
			// pairs; FromJson uses the same setting so both directions agree.
			settings.UseSimpleDictionaryFormat = true;

			DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T), settings);
			using (MemoryStream ms = new MemoryStream())
			{
				serializer.WriteObject(ms, charData);
				// ToArray is valid after Close on a MemoryStream, so the written JSON is still
				// read back.
				ms.Close();
				res = ms.ToArray();
			}

			return res;
		}

		public static T FromJson<T>(byte[] data)
		{
			T resData = default(T);

			DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings();
			settings.UseSimpleDictionaryFormat = true;

			DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T), settings);
			using (MemoryStream ms = new MemoryStream(data, false))
			{
				try
				{
					// Any parse failure is swallowed, so malformed JSON returns default(T), which
					// is null for the classes above; callers must check for it.
					resData = (T)serializer.ReadObject(ms);
				}
				catch (Exception)
				{
				}
			}

			return resData;
		}
	}
}
