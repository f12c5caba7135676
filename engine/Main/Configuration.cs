/*
 * Holds the data path, loading and default image filenames and a progress scale, and applies an
 * XML file's settings to the shared Core objects. Load reads the video, audio and magic sections
 * in that order, writing video values into Core.Video and volume into Core.Music. Core.Video must
 * exist before Load runs.
 */
using System;

using System.Xml;

using Talnetec.Video;
using Talnetec.Main;

namespace Talnetec.Main
{

	/// Sets the resolution, demo name and data and so on
	/// - logo to display while loading  
	public sealed class Configuration
	{
		/// path to the data in the data folder
		public string DataPath = "data/";

		/// String to the loading image
		public string LoadingImage = "";

		/// String to the default image
		public string DefaultImage = "";

		/// <summary>
		/// Replaced by the magic "rap" element; the loading screen divides its progress by this
		/// value.
		/// </summary>
		public double Progresscount = 666;

		/// constructor
		public Configuration()
		{
		}

		/// Loads the configuration from a .xml file in the datapath
		public void Load(String filename)
		{
			if (Core.Video == null)
			{
				throw new Exception("[ERROR] video not inited in configuration");
			}
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;

			// DataPath is concatenated directly, so it must end in a separator, e.g. "data/" +
			// "configuration.xml".
			doc.Load(DataPath + filename);

			XmlNodeList nodeList = doc.SelectNodes("//configuration/video/*");

			foreach (XmlNode node in nodeList)
			{
				switch (node.Name)
				{
					case "title":
						Core.Video.Title = node.InnerText;
						break;
	
					case "width":
		
						Core.Video.Width = Convert.ToInt32(node.InnerText);
						break;
	
					case "height":
	
						Core.Video.Height = Convert.ToInt32(node.InnerText);
						break;
	
					case "fullscreen":
						Core.Video.FullScreen = Convert.ToBoolean(node.InnerText);
						break;
	
					case "motionblur":
						Core.Video.MotionBlur =	Convert.ToBoolean(node.InnerText);
						break;
	
					case "loadingImage":
						LoadingImage = node.Attributes.GetNamedItem("filename").InnerText;
						break;
					case "defaultImage":
						DefaultImage = node.Attributes.GetNamedItem("filename").InnerText;
						break;

					// Values set before an unknown element remain applied when this throws.
					default:
						throw new Exception("unknown element in video section : " + node.Name + " = " + node.InnerText);
				}
			}

			nodeList = doc.SelectNodes("//configuration/audio/*");

			foreach (XmlNode node in nodeList)
			{
				// Unknown audio elements are ignored, unlike in the other sections.
				switch (node.Name)
				{
				case "volume":
					Core.Music.Volume = Convert.ToInt32(node.InnerText);
					break;
				}
			}

			nodeList = doc.SelectNodes("//configuration/magic/*");

			foreach (XmlNode node in nodeList)
			{
				switch (node.Name)
				{
					case "rap":
						Progresscount = Convert.ToDouble(node.InnerText);
						break;
					default:
						throw new Exception("unknown magic element: " + node.Name + " = " + node.InnerText);
				}
			}
		}
	
		public override string ToString()
		{
			return "datapath : " + DataPath;
		}
	}
}
