/*
 * Contract for a message that holds typed values by name and exposes its native pointer, text and
 * kind. Message implements it over native calls.
 */
namespace Caltavex
{
    using System;

    public interface IMessage
    {
        bool Exists(string name);
        void SetInt(string name, int value);
        void SetString(string name, string value);
        void SetByteArray(string name, byte[] value);

        int GetInt(string name);
        string GetString(string name);
        byte[] GetByteArray(string name);

        IntPtr Handle { get; }
        string Text { get; }
        MessageType Type { get; }
    }
}
