using System;

/// <summary>
/// Read/write buffer: bytes between readIdx and writeIdx are received but not yet read.
/// </summary>
public class ByteArray
{
    public byte[] bytes;
    public int readIdx = 0;
    public int writeIdx = 0;

    //未读的字节数
    public int length { get { return writeIdx - readIdx; } }
    //writeIdx之后的空间
    public int remain { get { return bytes.Length - writeIdx; } }

    public ByteArray(int size)
    {
        bytes = new byte[size];
    }

    //已写入的数据
    public ByteArray(byte[] data)
    {
        bytes = data;
        writeIdx = data.Length;
    }

    /// <summary>
    /// Only grows; the unread bytes move to the start of the new buffer.
    /// </summary>
    public void ReSize(int size)
    {
        if (size <= bytes.Length || size < length)
        {
            return;
        }
        byte[] newBytes = new byte[size];
        Array.Copy(bytes, readIdx, newBytes, 0, length);
        writeIdx = length;
        readIdx = 0;
        bytes = newBytes;
    }

    //未读的数据移到开头
    public void MoveBytes()
    {
        Array.Copy(bytes, readIdx, bytes, 0, length);
        writeIdx = length;
        readIdx = 0;
    }

    //剩余未读的数据很少时才移动
    public void CheckAndMoveBytes()
    {
        if (length < 8)
        {
            MoveBytes();
        }
    }
}
