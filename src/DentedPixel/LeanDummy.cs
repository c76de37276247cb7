namespace DentedPixel {
	/// <summary>
	/// Used for creating build fakes for Tween Option parameters
	/// </summary>
	public class LeanDummy {
	}
}
