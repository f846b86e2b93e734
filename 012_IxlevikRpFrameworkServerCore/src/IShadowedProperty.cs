namespace Ixlevik.RpFramework.Server.Core {
	/// <summary>
	/// Controls the "shadowing" behaviour of a property.
	/// The FRW runtime will take care of setting "live" values for a property that has this interface.(ex properties with CImeasurement module)
	/// </summary>
	public interface IShadowedProperty {
		/// <summary>
		/// Call this method to start "shadowing" the property.
		/// </summary>
		void StartShadowing();

		/// <summary>
		/// Call this method to stop "shadowing" the property.
		/// </summary>
		void StopShadowing();
	}
}
