using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Talnetec.Glue;

namespace Talnetec.Main
{
	/// Drives the sample channels that the expressions read as i(n), following the music.
	/// Each channel of the file holds the keyframes of one sample number.
	public sealed class Synchronizer
	{
		public Hashtable Samples = new Hashtable();

		private Dictionary<int, Channel> channels = new Dictionary<int, Channel>();

		public void Load(string filename) {
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(filename);

			foreach(XmlNode node in doc.SelectNodes("//synchronizer/channel")) {
				Channel channel = new Channel();
				// Enum.Parse is case-sensitive here, so type must match an InterpolationType
				// member exactly.
				channel.Type = (Channel.InterpolationType)Enum.Parse(typeof(Channel.InterpolationType), node.Attributes.GetNamedItem("type").InnerText);

				foreach(XmlNode key in node.SelectNodes("key")) {
					channel.SetKeyframe(new Channel.Keyframe(Convert.ToDouble(key.Attributes.GetNamedItem("time").InnerText), Convert.ToDouble(key.Attributes.GetNamedItem("value").InnerText)));
				}
				// A second channel with the same sample number replaces the first.
				channels[Convert.ToInt32(node.Attributes.GetNamedItem("sample").InnerText)] = channel;
			}
		}

		/// sets every sample to its channel's value at the given time
		public void SetTime(double seconds) {
			foreach(KeyValuePair<int, Channel> channel in channels) {
				// Only keys that have a channel are written; other entries in Samples keep their
				// values.
				Samples[channel.Key] = channel.Value.GetInterpolatedKeyframe(seconds);
			}
		}
	}
}
