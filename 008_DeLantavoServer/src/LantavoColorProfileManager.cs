/*
 * Builds the color profile list offered to all users: eleven fixed profiles with ids 1 to 11, plus
 * any .icm or .icc files found in the ColorProfiles subfolder of the server resource directory.
 * The constructor resolves that folder. The InitSystemList override fills SystemUserList with the
 * fixed entries, reads the local files, then marks user entries whose file is gone as inactive.
 * Each local file's color space comes from its header via GetIcmColorSpace, and files it cannot
 * classify are left out. Storage and change handling come from the preset manager base class.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

using Ninject;

namespace De.Lantavo.Server
{

	/// <summary>
	/// The <see cref="LantavoColorProfileManager"/> manages the storage and retrieval of <see cref="LantavoColorProfile"/>s.
	/// </summary>
	public class LantavoColorProfileManager : LantavoPresetManager<LantavoColorProfile>, ILantavoColorProfileProvider
	{
		#region Properties

		#region ResourceDirectory

		/// <summary>
		/// Subfolder of the server resource directory that is scanned for extra profile files;
		/// ReadLocalProfiles tolerates it being absent.
		/// </summary>
		private const string COLOR_PROFILE_FOLDER = "ColorProfiles";
		#endregion

		#region DeviceProfiles

		/// <summary>
		/// File names of the built-in profiles. Each fixed entry stores its name as-is in FileName,
		/// without a folder, unlike local entries, which carry the full path returned by directory
		/// enumeration.
		/// </summary>
		private const string _iccProfileSrgb = "sRGB_IEC61966-2-1_noBPC.icc";
		private const string _iccProfileLab = "lab.icm";
		private const string _iccProfileGrey = "default_gray.icc";
		private const string _iccProfileSwop = "SWOP2006_Coated5_GCR_bas.icc";
		private const string _iccProfileEuroscale = "ISOcoated.icc";
		private const string _iccProfileEuroscaleV2 = "ISOcoated_v2_eci.icc";
		private const string _iccProfileCadColors = "cad_colors_rgb.icm";
		private const string _iccProfileDorrelorCad = "DORRELOR_CAD_RGB.icm";
		private const string _iccProfileDorrelor2300 = "DORRELOR2300_RGB.icm";
		private const string _iccProfileDorrelor720 = "dorrelor129-g20-comp.icm";
		private const string _iccProfileDeviceCmyk = "ps_emulate_cmyk.icc";
		/// <summary>
		/// Public ids of the fixed profiles. Each is set as Id on exactly one entry in
		/// InitSystemList, and the values run 1 to 11 with no gaps.
		/// </summary>
		public const int IccIdSRgb = 1;
		public const int IccIdSwop = 2;
		public const int IccIdEuroscale = 3;
		public const int IccIdCadColors = 4;
		public const int IccIdDorrelorCad = 5;
		public const int IccIdDorrelor2300 = 6;
		public const int IccIdEuroscaleV2 = 7;
		public const int IccIdDorrelor720 = 8;
		public const int IccIdDeviceCmyk = 9;
		public const int IccIdLab = 10;
		public const int IccIdGrey = 11;
		#endregion

		#region ColorProfileAbsolutePath

		/// <summary>
		/// Always replaced in the constructor, which either sets the combined path or throws before
		/// reaching it.
		/// </summary>
		private readonly string _colorProfileAbsoluteFolder = string.Empty;
		#endregion

		#endregion

		#region Constructors

		#region Ninject

		[Inject]
		public LantavoColorProfileManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager)
			: base(LantavoChanges.ColorProfile, "colorprofiles.xml", sessionManager, settingManager, false)
		{
			// Only the resource directory itself is required; a missing ColorProfiles subfolder is
			// reported later as a warning instead of failing construction.
			var resourceDir = settingManager.ServerSetting.ResourceDirectory;
			if (!Directory.Exists(resourceDir))
			{
				throw new DirectoryNotFoundException(LantavoNewToolsPortable.ExceptionFormat("{0} not found: {1}", nameof(LantavoServerSetting.ResourceDirectory), resourceDir));
			}
			// Combined once here; every later folder check and enumeration uses this absolute
			// path.
			_colorProfileAbsoluteFolder = Path.Combine(resourceDir, COLOR_PROFILE_FOLDER);
		}
		#endregion

		#endregion

		#region Methods

		#region Protected

		#region InitSystemUserList

		/// <summary>
		/// Adds the fixed data entries to the <see cref="LantavoPresetManager{TPreset}.SystemUserList"/> which is passed to all users.
		/// </summary>
		/// <exception cref="InvalidOperationException">If <see cref="LantavoPresetManager{TPreset}.SystemUserList"/> is NULL.</exception>
		protected override void InitSystemList()
		{
			if (this.SystemUserList == null)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("{0} not yet created", nameof(this.SystemUserList)));
			}
			// All fixed entries are SystemTag and active. CheckForOrphans looks only at UserTag
			// entries, so it never deactivates these, even though their FileName is a bare name.
			var profileSRgb = new LantavoColorProfile
			{
				Id = IccIdSRgb,
				DisplayName = "sRgb",
				FileName = _iccProfileSrgb,
				InputColorManagementColorSpace = LantavoColorManagementColorSpace.sRGB,
				IconKey = LantavoColorProfileIconKey.SRGB,
				TagType = LantavoTagType.SystemTag,
				IsActive = true
			};
			SystemUserList.AddListEntry(profileSRgb);

			var profileSwop = new LantavoColorProfile
			{
				Id = IccIdSwop,
				DisplayName = "SWOP",
				FileName = _iccProfileSwop,
				InputColorManagementColorSpace = LantavoColorManagementColorSpace.CMYK,
				IconKey = LantavoColorProfileIconKey.CMYK,
				TagType = LantavoTagType.SystemTag,
				IsActive = true
			};
			SystemUserList.AddListEntry(profileSwop);

			var profileEuroscale = new LantavoColorProfile()
			{
				Id = IccIdEuroscale,
				DisplayName = "EuroScale",
				FileName = _iccProfileEuroscale,
				InputColorManagementColorSpace = LantavoColorManagementColorSpace.CMYK,
				IconKey = LantavoColorProfileIconKey.CMYK,
				TagType = LantavoTagType.SystemTag,
				IsActive = true
			};
			SystemUserList.AddListEntry(profileEuroscale);

			var profileCadColors = new LantavoColorProfile()
			{
				Id = IccIdCadColors,
				DisplayName = "CAD Colors",
				FileName = _iccProfileCadColors,
				InputColorManagementColorSpace = LantavoColorManagementColorSpace.sRGB,
				IconKey = LantavoColorProfileIconKey.SRGB,
				TagType = LantavoTagType.SystemTag,
				IsActive = true
			};
			SystemUserList.AddListEntry(profileCadColors);

			var profileDorrelorCad = new LantavoColorProfile()
			{
				Id = IccIdDorrelorCad,
				DisplayName = "DORRELOR CAD",
				FileName = _iccProfileDorrelorCad,
				InputColorManagementColorSpace = LantavoColorManagementColorSpace.sRGB,
				IconKey = LantavoColorProfileIconKey.SRGB,
				TagType = LantavoTagType.SystemTag,
				IsActive = true
			};
			SystemUserList.AddListEntry(profileDorrelorCad);

			var profileDorrelor2300 = new LantavoColorProfile()
			{
				Id = IccIdDorrelor2300,
				DisplayName = "DORRELOR 2300",
				FileName = _iccProfileDorrelor2300,
				InputColorManagementColorSpace = LantavoColorManagementColorSpace.sRGB,
				IconKey = LantavoColorProfileIconKey.SRGB,
				TagType = LantavoTagType.SystemTag,
				IsActive = true
			};
			SystemUserList.AddListEntry(profileDorrelor2300);

			var profileEuroscaleV2 = new LantavoColorProfile()
			{
				Id = IccIdEuroscaleV2,
				DisplayName = "EuroScale V2",
				FileName = _iccProfileEuroscaleV2,
				InputColorManagementColorSpace = LantavoColorManagementColorSpace.CMYK,
				IconKey = LantavoColorProfileIconKey.CMYK,
				TagType = LantavoTagType.SystemTag,
				IsActive = true
			};
			SystemUserList.AddListEntry(profileEuroscaleV2);

			var profileDorrelor720 = new LantavoColorProfile()
			{
				Id = IccIdDorrelor720,
				DisplayName = "DORRELOR 720",
				FileName = _iccProfileDorrelor720,
				InputColorManagementColorSpace = LantavoColorManagementColorSpace.sRGB,
				IconKey = LantavoColorProfileIconKey.SRGB,
				TagType = LantavoTagType.SystemTag,
				IsActive = true
			};
			SystemUserList.AddListEntry(profileDorrelor720);

			var profileDeviceCmyk = new LantavoColorProfile()
			{
				Id = IccIdDeviceCmyk,
				DisplayName = "Device CMYK",
				FileName = _iccProfileDeviceCmyk,
				InputColorManagementColorSpace = LantavoColorManagementColorSpace.CMYK,
				IconKey = LantavoColorProfileIconKey.CMYK,
				TagType = LantavoTagType.SystemTag,
				IsActive = true
			};
			SystemUserList.AddListEntry(profileDeviceCmyk);

			// Lab and Grey get IconKey None, while the other nine use the SRGB or CMYK icon
			// matching their color space.
			var profileLab = new LantavoColorProfile
			{
				Id = IccIdLab,
				DisplayName = "Lab",
				FileName = _iccProfileLab,
				InputColorManagementColorSpace = LantavoColorManagementColorSpace.CIE_Lab,
				IconKey = LantavoColorProfileIconKey.None,
				TagType = LantavoTagType.SystemTag,
				IsActive = true
			};
			SystemUserList.AddListEntry(profileLab);

			var profileGrey = new LantavoColorProfile
			{
				Id = IccIdGrey,
				DisplayName = "Grey",
				FileName = _iccProfileGrey,
				InputColorManagementColorSpace = LantavoColorManagementColorSpace.Grey,
				IconKey = LantavoColorProfileIconKey.None,
				TagType = LantavoTagType.SystemTag,
				IsActive = true
			};
			SystemUserList.AddListEntry(profileGrey);

			// Local files are read after the fixed entries, and the orphan check runs last, so
			// newly added user entries are checked too.
			ReadLocalProfiles();
			CheckForOrphans();
		}

		void ReadLocalProfiles()
		{
			if (Directory.Exists(_colorProfileAbsoluteFolder))
			{
				foreach (var icmFile in Directory.EnumerateFiles(_colorProfileAbsoluteFolder))
				{
					// Compares the full enumerated path against existing FileName values by exact,
					// case-sensitive string equality, so a path already in the list is not added
					// again.
					if (!SystemUserList.InnerList.Any(x => x.FileName == icmFile))
					{
						// The extension test is case-insensitive: "Print.Icm" gives ".ICM" and
						// passes, while files with any other extension are ignored without a trace
						// message.
						var ext = Path.GetExtension(icmFile).ToUpperInvariant();
						if (ext == ".ICM" || ext == ".ICC")
						{
							// No Id is set on local entries here; DisplayName is the file name
							// without its extension.
							var profile = new LantavoColorProfile
							{
								DisplayName = Path.GetFileNameWithoutExtension(icmFile),
								FileName = icmFile,
								InputColorManagementColorSpace = GetIcmColorSpace(icmFile),
								IconKey = LantavoColorProfileIconKey.None,
								TagType = LantavoTagType.UserTag,
								IsActive = true
							};
							// A file whose header cannot be read or classified yields None and is
							// skipped. GetIcmColorSpace only returns Lab, sRGB or CMYK, so a grey
							// local profile is skipped as well.
							if (profile.InputColorManagementColorSpace != LantavoColorManagementColorSpace.None)
							{
								// Lab profiles match neither case and keep IconKey None.
								switch (profile.InputColorManagementColorSpace)
								{
									case LantavoColorManagementColorSpace.sRGB:
										profile.IconKey = LantavoColorProfileIconKey.SRGB;
										break;
									case LantavoColorManagementColorSpace.CMYK:
										profile.IconKey = LantavoColorProfileIconKey.CMYK;
										break;
								}
								SystemUserList.AddListEntry(profile);
								LantavoTracer.TraceInfo("The custom profile {0} was added from {1}.", profile.DisplayName, icmFile);
							}
						}
					}
				}
			}
			else
			{
				LantavoTracer.TraceWarning("No local profile folder found at {0}. Working with fixed profiles only.", _colorProfileAbsoluteFolder);
			}
		}

		void CheckForOrphans()
		{
			// A missing file sets IsActive to false but leaves the entry in the list; if the file
			// exists again on a later call, IsActive returns to true.
			foreach (var colorProfile in SystemUserList.InnerList.Where(x => x.TagType == LantavoTagType.UserTag))
			{
				colorProfile.IsActive = File.Exists(colorProfile.FileName);
			}
		}
		/// <summary>
		/// Reads the two 4-byte header fields that follow the first 16 bytes and returns a value
		/// only when the connection space is Lab. For example, an RGB data space with a Lab
		/// connection space gives sRGB. The same data space with an XYZ connection space, a file
		/// shorter than 24 bytes, or any exception during open or read gives None.
		/// </summary>
		[SuppressMessage("ReSharper", "CommentTypo", Justification = "Just a lead in")]
		static LantavoColorManagementColorSpace GetIcmColorSpace(string icmFile)
		{
			var colorSpace = LantavoColorManagementColorSpace.None;

			try
			{
				byte[] buf;
				using (var cmProfile = new FileStream(icmFile, FileMode.Open, FileAccess.Read))
				{
					cmProfile.Seek(16, SeekOrigin.Begin);
					buf = new byte[8]; // data color space and connection space fields
					// If fewer than 8 bytes come back, both fields are skipped and the result
					// stays None.
					if (cmProfile.Read(buf, 0, 8) == 8)
					{
						// Each field is reversed on its own, so both halves end up in the byte
						// order BitConverter expects and can be compared directly against the enum
						// values.
						if (BitConverter.IsLittleEndian) // ICC profile data is in big endian
						{
							Array.Reverse(buf, 0, 4);
							Array.Reverse(buf, 4, 4);
						}
						// The data color space field; any value other than the three handled
						// cases, such as Gray, leaves the result at None.
						var counter = (ColorSpaceType)BitConverter.ToUInt32(buf, 0);
						var connectionSpace = BitConverter.ToUInt32(buf, 4);
						if (connectionSpace == (uint)ColorSpaceType.CIELAB)
						{
							switch (counter)
							{
								case ColorSpaceType.CIELAB:
									colorSpace = LantavoColorManagementColorSpace.CIE_Lab;
									break;
								case ColorSpaceType.RGB:
									colorSpace = LantavoColorManagementColorSpace.sRGB;
									break;
								case ColorSpaceType.CMYK:
									colorSpace = LantavoColorManagementColorSpace.CMYK;
									break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions from opening or reading are logged and swallowed, so the caller only
				// sees None and skips the file.
				LantavoTracer.TraceExceptionMessageAndType(ex, "Cannot read ICC file {0}", icmFile);
			}

			return colorSpace;
		}

		/// <summary>
		/// Values are header signatures as read by the conversion above; only CIELAB, RGB and CMYK
		/// take part in the mapping.
		/// </summary>
		enum ColorSpaceType : uint
		{
			CIEXYZ = 1482250784, // XYZ
			CIELAB = 1281450528, // Lab
			CIELUV = 1282766368, // Luv
			YCbCr = 1497588338,  // YCbr
			CIEYxy = 1501067552, // Yxy
			RGB = 1380401696, // RGB
			Gray = 1196573017, // GRAY
			HSV = 1213421088, // HSV
			HLS = 1212961568, // HLS
			CMYK = 1129142603, // CMYK
			CMY = 1129142560, // CMY
			Color2 = 843271250, // 2CLR
			Color3 = 860048466, // 3CLR
			Color4 = 876825682, // 4CLR
			Color5 = 893602898, // 5CLR
			Color6 = 910380114, // 6CLR
			Color7 = 927157330, // 7CLR
			Color8 = 943934546, // 8CLR
			Color9 = 960711762, // 9CLR
			Color10 = 1094929490, // ACLR
			Color11 = 1111706706, // BCLR
			Color12 = 1128483922, // CCLR
			Color13 = 1145261138, // DCLR
			Color14 = 1162038354, // ECLR
			Color15 = 1178815570, // FCLR
		};
		#endregion

		#endregion

		#endregion

	}
}
