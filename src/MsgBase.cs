using System;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// 协议基类. The protocol name is the full type name, e.g. login.MsgLogin; it is written as a
/// two-byte big-endian length and the UTF-8 name, and the body is the public fields as UTF-8 JSON.
/// </summary>
public class MsgBase
{
    [JsonIgnore]
    public string _cmd
    {
        get { return GetType().ToString(); }
    }

    //编码协议名
    public static byte[] EncodeName(MsgBase msgBase)
    {
        byte[] nameBytes = Encoding.UTF8.GetBytes(msgBase._cmd);
        int len = nameBytes.Length;
        byte[] bytes = new byte[2 + len];
        bytes[0] = (byte)(len / 256);
        bytes[1] = (byte)(len % 256);
        Array.Copy(nameBytes, 0, bytes, 2, len);
        return bytes;
    }

    /// <summary>
    /// count is every byte read, length included; "" and 0 when the bytes can't hold a whole name.
    /// </summary>
    public static string DecodeName(byte[] bytes, int offset, out int count)
    {
        count = 0;
        if (offset + 2 > bytes.Length)
        {
            return "";
        }
        int len = (bytes[offset] << 8) | bytes[offset + 1];
        if (len <= 0 || offset + 2 + len > bytes.Length)
        {
            return "";
        }
        count = 2 + len;
        return Encoding.UTF8.GetString(bytes, offset + 2, len);
    }

    //编码协议体
    public static byte[] Encode(MsgBase msgBase)
    {
        string s = JsonConvert.SerializeObject(msgBase);
        return Encoding.UTF8.GetBytes(s);
    }

    /// <summary>
    /// Returns null for a name that is no message type.
    /// </summary>
    public static MsgBase Decode(string protoName, byte[] bytes, int offset, int count)
    {
        Type type = Type.GetType(protoName);
        if (type == null || !typeof(MsgBase).IsAssignableFrom(type))
        {
            Debug.LogError("MsgBase.Decode fail, unknown protocol " + protoName);
            return null;
        }
        string s = Encoding.UTF8.GetString(bytes, offset, count);
        return (MsgBase)JsonConvert.DeserializeObject(s, type);
    }
}
