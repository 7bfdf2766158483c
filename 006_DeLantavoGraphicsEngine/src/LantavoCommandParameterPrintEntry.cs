using System;
using De.Lantavo.Common.Model;

namespace De.Lantavo.GraphicsEngine
{
	/// <summary>
	/// Print command parameter entry
	/// </summary>
	public class LantavoCommandParameterPrintEntry
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the LantavoCommandParameterPrintEntry class.
		/// </summary>
		/// <param name="inputSetup">Input setup string</param>
		/// <param name="printObject">Corresponding print object</param>
		/// <exception cref="ArgumentNullException">If the printObject parameter is NULL</exception>
		public LantavoCommandParameterPrintEntry(string inputSetup, LantavoPrintObject printObject)
		{
			// Argument test
			if (printObject == null)
			{
				throw new ArgumentNullException("printObject");
			}

			// A null input setup is accepted and stored as given; only the print object is
			// checked.
			this.InputSetup = inputSetup;

			this.PrintObjectId = printObject.Id;

			// The position is stored in pixels at the print object's own resolution, so it stays
			// valid only while that resolution is unchanged.
			this.PrintPosition = printObject.PrintPosition.ToPixelPosition(printObject.PrintResolution);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets input setup string
		/// </summary>
		public string InputSetup { get; private set; }

		/// <summary>
		/// Gets the print position of the corresponding print object
		/// </summary>
		public LantavoPixelPosition PrintPosition { get; private set; }

		/// <summary>
		/// Gets the id of the corresponding print object
		/// </summary>
		public long PrintObjectId { get; private set; }

		#endregion
	}
}
