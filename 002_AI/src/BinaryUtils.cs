using System.Text;
using Newtonsoft.Json;

/// <summary>
/// Turns objects into bytes for RPC payloads and back (UTF-8 JSON with type names, so arrays of
/// records round-trip). byte[].Deserialize&lt;T&gt;() is the reading side.
/// </summary>
public static class BinaryUtils
{
    private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, ContractResolver = new DataOnly() };

    // Only stored data travels: read-only properties are computed on the receiving side (and may need catalogs the sender lacks).
    private sealed class DataOnly : Newtonsoft.Json.Serialization.DefaultContractResolver
    {
        protected override Newtonsoft.Json.Serialization.JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
        {
            var p = base.CreateProperty(member, memberSerialization);
            if (member is System.Reflection.PropertyInfo pi && !pi.CanWrite) p.ShouldSerialize = _ => false;
            return p;
        }
    }

    public static byte[] Serialize<T>(T value) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, settings));

    public static T Deserialize<T>(this byte[] bytes) => bytes == null ? default : JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes), settings);
}
