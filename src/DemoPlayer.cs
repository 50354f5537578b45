/*
 * Plays a list of effects back to back on one timeline and saves or restores their editor-tuned
 * properties. AddDemoEffect appends an instance and extends the total length, and Load prepares
 * each instance once. Render is then called every frame with the demo time in milliseconds; it
 * picks the effect whose slot covers that time and passes it times in seconds. SaveSettings and
 * LoadSettings round-trip property values through DemoSettings.xml, matching effects by instance
 * name and properties by property name.
 */
namespace LorneRel
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Xml;
	using SlimDX;
	using SlimDX.Direct3D9;
	using SlimDX.Windows;
	using LorneRel.Editor;

	/// <summary>
	/// One scheduled use of an effect; Duration is in milliseconds, and EndTime is set by Render
	/// when the instance becomes current.
	/// </summary>
	public class DemoEffectInstance
	{
		public DemoEffect Effect;
		public float Duration;
		public float EndTime;
		public bool Loaded;
		public string Name;
	}

	public class DemoPlayer
	{
		private Device device;
		private List<DemoEffectInstance> effects;
		
		private DemoEffectInstance currentEffect;
		private float effectTime;
		private float lastTime;

		private float totalTime;

		public List<DemoEffectInstance> Effects
		{
			get { return effects; }
		}

		public DemoPlayer(Device setDevice)
		{
			this.device = setDevice;

			effects = new List<DemoEffectInstance>();
		}

		public void AddDemoEffect(DemoEffect effect, float duration, string name)
		{
			DemoEffectInstance instance = new DemoEffectInstance();
			instance.Effect = effect;
			// Duration arrives in seconds and is stored in milliseconds, the unit Render compares
			// demoTime with; totalTime is the sum of all slots.
			instance.Duration = duration * 1000;
			instance.Name = name;

			totalTime += duration * 1000;

			effects.Add(instance);
		}

		public void Render(float demoTime)
		{			
			// Any exception from effect selection or from the effect's Render is discarded,
			// including when no effect is selected, so playback carries on with the next frame.
			try
			{
				if (demoTime > totalTime)
				{
					Demo.Instance.Stop();
				}

				if (currentEffect == null || demoTime > currentEffect.EndTime)
				{
					float currentEffectTime = 0;
				
					// Takes the first slot whose cumulative end exceeds demoTime. With durations
					// 5000 and 10000 at demoTime 6000, the second slot is picked, and its EndTime
					// becomes 16000, counted from the switch time rather than the slot start.
					foreach (DemoEffectInstance instance in effects)
					{
						currentEffectTime += instance.Duration;

						if (currentEffectTime > demoTime)
						{							
							currentEffect = instance;
							currentEffect.EndTime = demoTime + currentEffect.Duration;
							// Resetting lastTime makes this frame's elapsedTime zero, so
							// effectTime starts at 0 for the new effect.
							effectTime = 0;
							lastTime = demoTime;
							break;
						}
					}
				}

				float elapsedTime = demoTime - lastTime;

				effectTime += elapsedTime;
				lastTime = demoTime;

				currentEffect.Effect.Render(demoTime / 1000, effectTime / 1000, elapsedTime / 1000);
				
			}
			catch
			{
				
			}
		}

		public DemoEffect GetCurrentEffect()
		{
			if (this.currentEffect != null)
				return this.currentEffect.Effect;
			return null;
		}

		public int GetCurrentEffectDuration()
		{
			// With no effect selected yet, a default of 100 is returned; otherwise the duration in
			// milliseconds, truncated to int.
			if (this.currentEffect == null)
				return 100;
			return (int)this.currentEffect.Duration;
		}

		public void Load()
		{
			foreach (DemoEffectInstance instance in effects)
			{
				// The Loaded flag lets Load run again after more effects are added without
				// reloading the earlier ones.
				if (!instance.Loaded)
				{
					instance.Effect.Load();
					instance.Loaded = true;
				}
			}
		}

		public void SaveSettings()
		{
			XmlTextWriter writer = new XmlTextWriter("DemoSettings.xml", null);
			writer.Formatting = Formatting.Indented;
			writer.WriteStartDocument();
			writer.WriteStartElement("Settings");

			foreach (DemoEffectInstance instance in effects)
			{

				PropertyInfo[] propertyInfos;

				writer.WriteStartElement(instance.Name);

				propertyInfos = instance.Effect.GetType().GetProperties();
				foreach (PropertyInfo prop in propertyInfos)
				{

					object[] attributes = prop.GetCustomAttributes(false);
					foreach (object attribute in attributes)
					{
						// A property is written only if one of its attributes has
						// EditorControlAttribute as its immediate base class, once per such
						// attribute, inside an element named after the instance.
						if (attribute.GetType().BaseType == typeof(EditorControlAttribute))
						{


							writer.WriteStartElement(prop.Name);

							writer.WriteString(Convert.ToString(prop.GetValue(instance.Effect, null), CultureInfo.InvariantCulture));						


							writer.WriteEndElement();
						}
					}
				}

				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Flush();
			writer.Close();
			Console.WriteLine("Saving done!");
		}

		public void LoadSettings()
		{
			XmlTextReader reader = new XmlTextReader("DemoSettings.xml");
			reader.XmlResolver = null;

			string currentEffectName = "";
			string currentName = "";
			// Depth counts open elements: 1 is Settings, 2 an effect name, 3 a property name, so
			// each text node targets the last effect and property names seen.
			int currentDepth = 0;
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element: // The node is an element.
						currentDepth++;
						if (currentDepth == 2)
						{							
							currentEffectName = reader.Name;
						}
						if (currentDepth > 2)
						{
							currentName = reader.Name;
						}
						// An empty element, such as a scene without properties, has no EndElement.
						if (reader.IsEmptyElement)
						{
							currentDepth--;
						}
						break;
					case XmlNodeType.Text:
						if (currentDepth > 1)

						{
							foreach (DemoEffectInstance instance in effects)
							{
								// Every instance with the saved name receives the value; unknown
								// effect or property names are skipped.
								if (currentEffectName == instance.Name)
								{
									PropertyInfo[] propertyInfos;
									
									propertyInfos = instance.Effect.GetType().GetProperties();
									foreach (PropertyInfo prop in propertyInfos)
									{
										

										object[] attributes = prop.GetCustomAttributes(false);
										foreach (object attribute in attributes)
										{
											if (attribute.GetType().BaseType == typeof(EditorControlAttribute))
											{												
												if (currentName == prop.Name)
												{													
													if (prop.PropertyType == typeof(float))
													{														
														// Only float and string properties are restored;
														// floats are saved and read in the invariant culture,
														// so a file reads the same under any regional setting.
														prop.SetValue(instance.Effect, float.Parse(reader.Value, CultureInfo.InvariantCulture), null);
														Console.WriteLine("Loading: " + reader.Value + " to " + currentName + " float");
													}
													if (prop.PropertyType == typeof(string))
													{														
														prop.SetValue(instance.Effect, reader.Value, null);
														Console.WriteLine("Loading: " + reader.Value + " to " + currentName + " str");
													}
												}
											}
										}
									}
								}
							}
						}
						break;
					case XmlNodeType.Attribute:
						break;
					case XmlNodeType.EndElement:
						currentDepth--;
						break;
				}

			}
			reader.Close();
			Console.WriteLine("Loading done!");
		}
	}
}
