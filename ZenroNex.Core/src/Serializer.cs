namespace ZenroNex.Core {
	/// <summary>
	/// Handed to Serializable.serialize; the serialized form is the returned dictionary.
	/// </summary>
	public class Serializer {
	}
}
