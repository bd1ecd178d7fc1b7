/*
 * Provides collections that XmlSerializer can read and write. XmlDictionary writes each entry as
 * item/key/value elements and reads the same shape back; its value serializer also accepts
 * HostInfo and lists of strings or FileInfo when V is object. XmlStack and XmlQueue are plain
 * lists with stack and queue methods added.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace IModule.SerializableCollections
{
	/// <summary>
	/// XmlSerializerで読み書きできるDictionary。値がobjectならコンテキストに入る型を受け付ける。
	/// </summary>
	public class XmlDictionary<K, V> : Dictionary<K, V>, IXmlSerializable
	{
		static readonly XmlSerializer keySerializer = new XmlSerializer(typeof(K));
		static readonly XmlSerializer valueSerializer = new XmlSerializer(typeof(V),
			new[] { typeof(HostInfo), typeof(List<string>), typeof(List<FileInfo>) });

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// An empty element has no end tag, so once the reader is past it there is nothing more
			// to consume. Reading on would take in the next sibling.
			bool empty = reader.IsEmptyElement;
			reader.Read();
			if (empty)
				return;
			reader.MoveToContent();
			while (reader.NodeType == XmlNodeType.Element)
			{
				reader.ReadStartElement("item");
				reader.ReadStartElement("key");
				K key = (K)keySerializer.Deserialize(reader);
				reader.ReadEndElement();
				reader.ReadStartElement("value");
				V value = (V)valueSerializer.Deserialize(reader);
				reader.ReadEndElement();
				reader.ReadEndElement();
				Add(key, value);
				reader.MoveToContent();
			}
			// Consumes the dictionary's own end tag, leaving the caller's reader on the next
			// sibling.
			reader.ReadEndElement();
		}

		public void WriteXml(XmlWriter writer)
		{
			foreach (KeyValuePair<K, V> pair in this)
			{
				writer.WriteStartElement("item");
				writer.WriteStartElement("key");
				keySerializer.Serialize(writer, pair.Key);
				writer.WriteEndElement();
				writer.WriteStartElement("value");
				valueSerializer.Serialize(writer, pair.Value);
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
		}
	}

	/// <summary>XmlSerializerで読み書きできるスタック。最後にPushしたものからPopする。</summary>
	public class XmlStack<T> : List<T>
	{
		public void Push(T item)
		{
			Add(item);
		}

		public T Pop()
		{
			// An empty stack throws here, because index -1 is out of range.
			T item = this[Count - 1];
			RemoveAt(Count - 1);
			return item;
		}
	}

	/// <summary>XmlSerializerで読み書きできるキュー。</summary>
	public class XmlQueue<T> : List<T>
	{
		public void Enqueue(T item)
		{
			Add(item);
		}

		public T Peek()
		{
			return this[0];
		}

		public T Dequeue()
		{
			T item = this[0];
			RemoveAt(0);
			return item;
		}
	}
}
