/*
 * Selects scanner-or-camera capture or file browsing, with XmlEnum fixing each serialized name to
 * match its member.
 */
using System.Xml.Serialization;

namespace Seagull.Controls
{
	public enum ImageCaptureType
	{
		[XmlEnum("ScannerOrCamera")]
		ScannerOrCamera,
		[XmlEnum("FileBrowser")]
		FileBrowser
	}
}
