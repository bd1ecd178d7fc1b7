/*
 * Reads and writes objects of one type as XML files, using a serializer created once per type.
 * TryDeserialize and Resume return false or the default value, instead of throwing, when the file
 * is missing, unreadable or holds null. Copy makes a deep copy by a round trip through memory.
 */
using System.IO;
using System.Xml.Serialization;

namespace IModule
{
	/// <summary>
	/// XMLファイルへの保存と読み込み。
	/// </summary>
	public class Serializer<T>
	{
		static readonly XmlSerializer serializer = new XmlSerializer(typeof(T));

		public static T Deserialize(string path)
		{
			// FileShare.ReadWrite allows the read even while another handle has the file open for
			// writing.
			using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				return (T)serializer.Deserialize(fs);
			}
		}

		public static bool TryDeserialize(string path, out T obj)
		{
			obj = default(T);
			if (!File.Exists(path))
				return false;
			try
			{
				obj = Deserialize(path);
				return obj != null;
			}
			catch
			{
				return false;
			}
		}

		public static void Serialize(T obj, string path)
		{
			using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				serializer.Serialize(fs, obj);
			}
		}

		/// <summary>コマンドの状態を保存する</summary>
		public static void Suspend(T obj, string path)
		{
			Serialize(obj, path);
		}

		/// <summary>保存した状態を読む。読めなければnull</summary>
		public static T Resume(string path)
		{
			T obj;
			TryDeserialize(path, out obj);
			return obj;
		}

		public static T Copy(T obj)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				serializer.Serialize(ms, obj);
				ms.Position = 0;
				return (T)serializer.Deserialize(ms);
			}
		}
	}
}
