/*
 * Converts unmanaged structs to and from byte arrays, with null meaning unreadable input.
 */
namespace SharpTalkUDSHost
{
    public interface IStructSerializer
    {
        public byte[] Serialize<T>(T data) where T : unmanaged;
        public T? Deserialize<T>(byte[] data) where T : unmanaged;
    }
}
