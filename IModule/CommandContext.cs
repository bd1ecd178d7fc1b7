/*
 * Carries named command parameters in one XmlDictionary that can be written to an XML file and
 * read back. Put stores or replaces a value by key, and a null key is mapped to "commandname". Get
 * reports whether a key exists, Get2 returns the value or null, and Delete drops a key. Serialize
 * and DeSerialize move the whole object through the generic Serializer.
 */
using System;
using System.Collections.Generic;
using IModule.SerializableCollections;

namespace IModule
{
    /// <summary>
    /// コマンドに渡す情報をカプセル化している。
    /// </summary>
    public class CommandContext
    {
        /// <summary>
        /// コマンドのパラメータを表す。シリアライズしているので中に入れ子でコレクションしてもいい
        /// </summary>
        public XmlDictionary<String, Object> command_param = new XmlDictionary<string, object>();
        /// <summary>
        /// コンストラクタ。XMLシリアライズの為デフォルトコンストラクタが必須
        /// </summary>
        public CommandContext()
        {
        }
        /// <summary>
        ///  コマンドのパラメータからキーに関連づけられた値を取得する
        /// </summary>
        /// <param name="name">キー</param>
        /// <param name="buff">値。ただし、キーに対応づけられた値がnullである時は、この引数もnullである。</param>
        /// <returns>キーが連想の集合内にあればtrue</returns>
        public bool Get(string name, out object buff)
        {
            // Returns false with buff null when the key is absent. A key stored with a null value
            // returns true, which is how callers tell a missing key from a null value.
            return this.command_param.TryGetValue(name, out buff);
        }

        /// <summary>
        /// コマンドのパラメータに値を格納する。
        /// </summary>
        /// <param name="name">key。nullの場合は"commandname"をキーとして格納</param>
        /// <param name="_param">値</param>
        public void Put(string name, Object _param)
        {
            if (name == null)
            {
                // A null key is stored under "commandname", replacing any earlier value there;
                // Put2 relies on this.
                this.command_param["commandname"] = _param;
            }
            else
            {
                // New keys are added and existing ones overwritten, so repeated Put calls with one
                // name keep only the last value.
                if (!this.command_param.ContainsKey(name))
                {
                    this.command_param.Add(name, _param);
                }
                else
                {
                    this.command_param[name] = _param;
                }
            }
        }

        /// <summary>
        ///  コマンドのパラメータからキーに関連づけられた値を取得する
        /// </summary>
        /// <param name="name">キー</param>
        /// <returns>キーに関連づけられた値。キーがなければnull</returns>
        public object Get2(string name)
        {
            object buff = null;
            // The TryGetValue result is dropped, so an absent key and a stored null both yield
            // null here, unlike Get.
            command_param.TryGetValue(name, out buff);
            return buff;
        }

        /// <summary>
        /// コマンドのパラメータから後で呼び出されるコマンドに値を渡す
        /// </summary>
        /// <remarks>コマンドのIDが必要もしくはわからないまま他のコマンドに引き渡すために利用されている。</remarks>
        public void Put2(Object _param)
        {
            // The value lands under "commandname", so a later command must read it with that key.
            this.Put(null, _param);
        }

        /// <summary>
        /// 情報をコンテキストから削除する。
        /// </summary>
        /// <param name="name">削除したい値に関連づけられているキー</param>
        public void Delete(string name)
        {
            // Deleting a key that is not present does nothing.
            if(command_param.ContainsKey(name)) command_param.Remove(name);
        }
        /// <summary>
        /// XMLにシリアライズ
        /// </summary>
        /// <param name="path">指定したファイルに出力</param>
        public void Serialize(string path)
        {
            // The public command_param field is what carries the parameters into the file;
            // DeSerialize reads the same format back into a new instance.
            Serializer<CommandContext>.Serialize(this, path);
        }
        /// <summary>
        /// 指定したファイルからシリアライズ情報を復元
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static CommandContext DeSerialize(string path)
        {
            return Serializer<CommandContext>.Deserialize(path);
        }
    }
}
