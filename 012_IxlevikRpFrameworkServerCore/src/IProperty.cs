using Ixlevik.RpFramework.Metaschema;

namespace Ixlevik.RpFramework.Server.Core {
	/// <summary>
	/// Don't modify this interface because MasterProperty()
	/// and ReferenceProperty() rely on it.
	/// </summary>
	public interface IProperty {
		/// <summary>
		/// Changing members here affects every implementation, as the summary warns.
		/// </summary>
		string			Name		{ get; }
		ServerObjectBase	Container	{ get; }

		PropertyMetadata	Metadata	{ get; }

		Schema				schema		{ get; }
	}

}
