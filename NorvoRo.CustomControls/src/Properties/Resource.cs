using System.Drawing;

namespace NorvoRo.CustomControls.Properties {
	/// <summary>
	/// The library's embedded images. Warning3D.png is a blank placeholder: the original art is missing.
	/// </summary>
	internal static class Resource {
		internal static Bitmap Warning3D => new Bitmap(typeof(Resource).Assembly.GetManifestResourceStream("NorvoRo.CustomControls.Properties.Warning3D.png"));
	}
}
