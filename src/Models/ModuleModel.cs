/*
 * Wraps one module name from the driver and maps known names to readable labels for the module
 * pickers. Description and ToString switch on the same names. For unknown names Description is
 * empty and ToString falls back to the bare name, so any driver name can still be shown.
 */
namespace Agilent.ModularInstruments.Core.SharedSfp.Models
{
	public class ModuleModel
	{
		/// <summary>
		/// Model is fixed once built; ServiceModel tells its pseudo entry apart by this text.
		/// </summary>
		public ModuleModel(string model)
		{
			this.Model = model;
		}

		public string Model
		{
			get;
			private set;
		}

		public string Description
		{
			get
			{
				// Paired receiver and source names share one label here; ToString puts the base
				// name in front to tell them apart.
				switch (this.Model)
				{
					case "M9214A": return "IF Digitizer";
					case "M9304A": return "Ice/Clock";
					case "M9305A": return "Jyn/Synth";
					case "M9306A": return "Winston/Cleaner";
					case "M9307A": return "Tonic/Mult/LO";
					case "M9312A": return "MD20/Output";
					case "M9313A": return "Buckfast/UpConv";
					case "M9365A": return "Euhaki/DnConv";
					case "M9403A": return "Optical Transmitter";
					case "M9404A": return "Optical Receiver";
					case "M9405A": return "Amplifier";
					case "M9406A": return "Optical Converter";
					case "M9407A": return "4 Port Optical Converter";
					case "M9408A": return "Dual Reflectometer";

					case "M943xR": return "TRx Receiver";
					case "M943xS": return "TRx Source";

					case "M9420AR":
					case "M9421AR": 
						return "TRx Receiver";

					case "M9420AS":
					case "M9421AS": 
						return "TRx Source";

					default: return string.Empty;
				}
			}
		}

		/// <summary>
		/// Gives the list text: a known name is followed by its label, and any other name is
		/// returned alone.
		/// </summary>
		public override string ToString()
		{
			switch (this.Model)
			{
				case "M9214A": return "M9214A IF Digitizer";
				case "M9304A": return "M9304A (Ice/Clock)";
				case "M9305A": return "M9305A (Jyn/Synth)";
				case "M9306A": return "M9306A (Winston/Cleaner)";
				case "M9307A": return "M9307A (Tonic/Mult/LO)";
				case "M9312A": return "M9312A (MD20/Output)";
				case "M9313A": return "M9313A (Buckfast/UpConv)";
				case "M9365A": return "M9365A (Euhaki/DnConv)";
				case "M9403A": return "M9403A (Optical Transmitter)";
				case "M9404A": return "M9404A (Optical Receiver)";
				case "M9405A": return "M9405A (Amplifier)";
				case "M9406A": return "M9406A (Optical Converter)";
				case "M9407A": return "M9407A (4 Port Optical Converter)";
				case "M9408A": return "M9408A (Dual Reflectometer)";

				case "M943xR": return "M943x TRx Receiver";
				case "M943xS": return "M943x TRx Source";

				case "M9420AR": return "M9420A TRx Receiver";
				case "M9420AS": return "M9420A TRx Source";

				case "M9421AR": return "M9421A TRx Receiver";
				case "M9421AS": return "M9421A TRx Source";

				default: return this.Model;
			}
		}
	}
}
