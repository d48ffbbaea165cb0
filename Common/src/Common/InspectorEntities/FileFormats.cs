/*
 * Lists the file formats as enum members, each carrying a FileFormatsAttributes that sets a
 * Visible flag and, on most members, a category, plus on many a comma-separated string of
 * uppercase extensions. Numbering is implicit: Reserved__Fmt is -1, so Unknown_Fmt is 0 and every
 * following member is one more, ending at Hl7_Fmt with 430. Max_Fmt is pinned at 431, one past
 * that run, while Folder and Scrambls_Fmt sit far outside it at explicit values. A member's number
 * therefore depends on its position, and its attribute data can only be read by reflection over
 * the enum's fields.
 */
using System;
using System.Xml.Serialization;

using Caltavex.Common;

namespace Caltavex.Common.InspectorEntities
{
	/// <summary>
	/// The list of supported file formats.
	/// </summary>
	[Serializable()]
	public enum FileFormats
	{
		/// <summary>
		/// Pinned at -1 so that Unknown_Fmt lands on 0. Changing it shifts every implicit member:
		/// setting it to 0, for example, would make Unknown_Fmt 1 and push Hl7_Fmt to 431, the same
		/// value as Max_Fmt. Enum.GetValues orders members by unsigned magnitude, so this -1
		/// (0xFFFFFFFF as unsigned) comes back after Scrambls_Fmt at 50000, not first.
		/// </summary>
		[FileFormatsAttributes(Visible=false)]
		Reserved__Fmt			= -1,
		/// <summary>
		/// Value 0, so default(FileFormats), a field of this type that was never assigned, and a
		/// cast of integer 0 all produce this member rather than Reserved__Fmt. It sets no
		/// Category, unlike bin_Unknown_Fmt further down, which is filed under
		/// FileCategories.Unknown; the two are distinct values, and an equality test against one
		/// never matches the other.
		/// </summary>
		[FileFormatsAttributes(Visible=true)]
		Unknown_Fmt,
		/// <summary>
		/// Value 1. Extension names are written in upper case without a leading dot, so a file's
		/// own extension has to lose its dot and be compared case-insensitively, or upper-cased,
		/// before it can match this string.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="PTF")]
		AES_Multiplus_Comm_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="TXT")]
		ASCII_Text_Fmt,
		/// <summary>
		/// Value 3 and the first member filed under Executables. Category is set per member and is
		/// not implied by the extension or by neighbouring members, so the same extension can
		/// appear under different categories elsewhere in the list.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Executables, Visible=true, Extensions="BAT")]
		MSDOS_Batch_File_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="AX")]
		Applix_Alis_Fmt,
		/// <summary>
		/// Value 5 and the first Image member. The list is not grouped by category, so members of
		/// one category are spread throughout it and can only be collected by reading each member's
		/// attribute.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="BMP")]
		BMP_Fmt,
		/// <summary>
		/// Value 6, with no Extensions at all. Many members omit it, so a lookup that starts from a
		/// file extension can never arrive at them, and code that reads the property has to handle
		/// it being unset.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		CT_DEF_Fmt,		
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="CDR")]
		Corel_Draw_Fmt,
		/// <summary>
		/// CGM_ClearText_Fmt, CGM_Binary_Fmt and CGM_Character_Fmt (values 8, 9 and 10) carry the
		/// same extension and the same category, so neither property tells them apart. Only the
		/// enum value distinguishes them, and a lookup from CGM yields all three.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="CGM")]
		CGM_ClearText_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="CGM")]
		CGM_Binary_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="CGM")]
		CGM_Character_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="CN")]
		Word_Connection_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		COMET_TOP_Word_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="CW")]
		CEOwrite_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		DSA101_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="RFT")]
		DCA_RFT_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		CDA_DDIF_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="CDS")]
		DG_CDS_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="DRW")]
		Micrografx_Draw_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true)]
		Data_Point_VistaWord_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="DX")]
		DECdx_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="WPF")]
		Enable_WP_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="EPS")]
		EPSF_Fmt,
		/// <summary>
		/// Value 23. Shares EPS with EPSF_Fmt just above but is filed under Image rather than
		/// VectorGraphic, so grouping by category separates two members that the file extension
		/// alone cannot separate.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="EPS")]
		Preview_EPSF_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Executables, Visible=true, Extensions="EXE")]
		MS_Executable_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true)]
		G31D_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="GIF")]
		GIF_87a_Fmt,
		/// <summary>
		/// GIF_87a_Fmt (value 26) and GIF_89a_Fmt (value 27) are two members for one extension and
		/// one category. Anything keyed on extension, such as a Dictionary from extension to
		/// member, has to allow several members per key; otherwise indexer assignment keeps only
		/// the last one, and a second Add throws.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="GIF")]
		GIF_89a_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="HW")]
		HP_Word_PC_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="I4")]
		IBM_1403_LinePrinter_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="IC")]
		IBM_DCF_Script_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="IF")]
		IBM_DCA_FFT_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		Interleaf_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="IMG")]
		GEM_Image_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="IP")]
		IBM_Display_Write_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="RAS")]
		Sun_Raster_Fmt,
		/// <summary>
		/// Value 36 and the first Lotus member. It shares SAM with SAMNA_Word_IV_Fmt (value 77),
		/// which is filed under Text, while Ami_Pro_StyleSheet_Fmt right after it lists no
		/// extension.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Lotus, Visible=true, Extensions="SAM")]
		Ami_Pro_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Lotus, Visible=true)]
		Ami_Pro_StyleSheet_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Databases, Visible=true)]
		MORE_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		Lyrix_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="M1")]
		MASS_11_Fmt,
		/// <summary>
		/// Value 41. Extensions are not limited to three characters: PNTG here, and TIFF, JPEG,
		/// HPGL and GRAFFLE further down, so code that compares or stores them must not assume a
		/// fixed width.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="PNTG")]
		MacPaint_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="DOC")]
		MS_Word_Mac_Fmt,
		[FileFormatsAttributes(Category=FileCategories.CommunicationFormat, Visible=true)]
		SmartWare_II_Comm_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="DOC")]
		MS_Word_Win_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="MM")]
		Multimate_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="FNX")]
		Multimate_Fnote_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		Multimate_Adv_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		Multimate_Adv_Fnote_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="MM")]
		Multimate_Adv_II_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="FNX")]
		Multimate_Adv_II_Fnote_Fmt,
		[FileFormatsAttributes(Category=FileCategories.SpreadSheet, Visible=true)]
		Multiplan_PC_Fmt,
		[FileFormatsAttributes(Category=FileCategories.SpreadSheet, Visible=true)]
		Multiplan_Mac_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="RTF")]
		MS_RTF_Fmt,
		/// <summary>
		/// MS_Word_PC_Fmt through MS_Word_PC_Misc_Fmt (values 54 to 58) are five consecutive
		/// members that all declare DOC under MsOffice. Together with the other DOC members above
		/// and below, a DOC file maps to many candidates, and the extension settles nothing between
		/// them.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="DOC")]
		MS_Word_PC_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="DOC")]
		MS_Word_PC_StyleSheet_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="DOC")]
		MS_Word_PC_Glossary_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="DOC")]
		MS_Word_PC_Driver_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="DOC")]
		MS_Word_PC_Misc_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		NBI_Async_Archive_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="ND")]
		Navy_DIF_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="NN")]
		NBI_Net_Archive_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		NIOS_TOP_Fmt,
		/// <summary>
		/// Value 63. A member may list several extensions in one string, separated by a comma and a
		/// space as in FP5, FP7 here. Splitting on the comma alone leaves the second piece with a
		/// leading space, so each piece has to be trimmed before it is compared.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Databases, Visible=true, Extensions="FP5, FP7")]
		FileMaker_Mac_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="OD")]
		ODA_Q1_11_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="OD")]
		ODA_Q1_12_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		OLIDIF_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="OW")]
		Office_Writer_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="PCX")]
		PC_Paintbrush_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		CPT_Comm_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="PIC")]
		Lotus_PIC_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="PCT")]
		Mac_PICT_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		Philips_Script_Word_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="PS")]
		PostScript_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		PRIMEWORD_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="Q1, QX")]
		Quadratron_Q_One_v1_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="Q1, QX")]
		Quadratron_Q_One_v2_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="SAM")]
		SAMNA_Word_IV_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="SDW")]
		Ami_Pro_Draw_Fmt,
		[FileFormatsAttributes(Category=FileCategories.SpreadSheet, Visible=true)]
		SYLK_Spreadsheet_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		SmartWare_II_WP_Fmt,
		[FileFormatsAttributes(Category=FileCategories.SpreadSheet, Visible=true, Extensions="WR1")]
		Symphony_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="TGA")]
		Targa_Fmt,
		/// <summary>
		/// Value 83. TIF and TIFF both map to this single member, the reverse of the CGM case: here
		/// one member owns two extensions, while there one extension belonged to three members.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="TIF, TIFF")]
		TIFF_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="TW")]
		Targon_Word_Fmt,
		[FileFormatsAttributes(Category=FileCategories.SpreadSheet, Visible=true, Extensions="SS")]
		Uniplex_Ucalc_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="UP")]
		Uniplex_WP_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="DOC")]
		MS_Word_UNIX_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		WANG_PC_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		WordERA_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="WF")]
		WANG_WPS_Comm_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="WPS, WPD")]
		WordPerfect_Mac_Fmt,
		/// <summary>
		/// Value 92, within the run from WordPerfect_Mac_Fmt (91) to WordPerfect_Misc_Fmt (101).
		/// WPD appears on the Mac, this, the VAX and the Misc members, while the macro, dictionary
		/// and other members between them list no extension, so a WPD lookup reaches four members
		/// and never those in between.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="WO, WPD")]
		WordPerfect_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="WPD")]
		WordPerfect_VAX_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		WordPerfect_Macro_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		WordPerfect_Dictionary_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		WordPerfect_Thesaurus_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		WordPerfect_Resource_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		WordPerfect_Driver_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		WordPerfect_Cfg_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		WordPerfect_Hyphenation_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="WPD")]
		WordPerfect_Misc_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="WM, PW")]
		WordMARC_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="WMF")]
		Windows_Metafile_Fmt,
		/// <summary>
		/// Value 104. It has the same WMF extension as Windows_Metafile_Fmt (103) just above but is
		/// filed under VectorGraphic instead of Image, so the extension splits across two
		/// categories.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="WMF")]
		Windows_Metafile_NoHdr_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Databases, Visible=true)]
		SmartWare_II_DB_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="WPG, QPG")]
		WordPerfect_Graphics_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="WS")]
		WordStar_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="WT")]
		WANG_WITA_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		Xerox_860_Comm_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		Xerox_Writer_Fmt,
		[FileFormatsAttributes(Category=FileCategories.SpreadSheet, Visible=true, Extensions="DIF")]
		DIF_SpreadSheet_Fmt,
		[FileFormatsAttributes(Category=FileCategories.SpreadSheet, Visible=true, Extensions="SSF")]
		Enable_Spreadsheet_Fmt,
		[FileFormatsAttributes(Category=FileCategories.SpreadSheet, Visible=true, Extensions="CAL")]
		SuperCalc_Fmt,
		[FileFormatsAttributes(Category=FileCategories.SpreadSheet, Visible=true)]
		UltraCalc_Fmt,
		[FileFormatsAttributes(Category=FileCategories.SpreadSheet, Visible=true)]
		SmartWare_II_SS_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Encapsulation, Visible=true, Extensions="SOF")]
		SOF_Encapsulation_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Presentation, Visible=true, Extensions="PPT")]
		PowerPoint_Win_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Presentation, Visible=true, Extensions="PPT")]
		PowerPoint_Mac_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Presentation, Visible=true, Extensions="PPT")]
		PowerPoint_95_Fmt,
		/// <summary>
		/// Value 120, the last member of the first unbroken block.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Presentation, Visible=true, Extensions="PPT")]
		PowerPoint_97_Fmt,

		/// <summary>
		/// Value 121. Blank lines and comment lines between members never reset the implicit count;
		/// only an explicit assignment such as Max_Fmt = 431 does.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.DesktopPublishing, Visible=true)]
		PageMaker_Mac_Fmt,
		[FileFormatsAttributes(Category=FileCategories.DesktopPublishing, Visible=true)]
		PageMaker_Win_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true)]
		MS_Works_Mac_WP_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true)]
		MS_Works_Mac_DB_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true)]
		MS_Works_Mac_SS_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true)]
		MS_Works_Mac_Comm_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="WPS")]
		MS_Works_DOS_WP_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="WDB")]
		MS_Works_DOS_DB_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true)]
		MS_Works_DOS_SS_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="WPS")]
		MS_Works_Win_WP_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="WDB")]
		MS_Works_Win_DB_Fmt,
		/// <summary>
		/// Value 132. S30 and S40 both map to this member alone, whereas MS_Works_DOS_SS_Fmt (129)
		/// above it lists no extension.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="S30, S40")]
		MS_Works_Win_SS_Fmt,
		/// <summary>
		/// Value 133, hidden with Visible=false and given no Category. With IFilter_Fmt it is one
		/// of two hidden members inside the 0–430 run, and it still holds its number, so deleting
		/// it would lower every later implicit value by one and change what any persisted integer
		/// maps to.
		/// </summary>
		[FileFormatsAttributes(Visible=false)]
		PC_Library_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		MacWrite_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		MacWrite_II_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true)]
		Freehand_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Encapsulation, Visible=true)]
		Disk_Doubler_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="HPGL")]
		HP_GL_Fmt,
		[FileFormatsAttributes(Category=FileCategories.DesktopPublishing, Visible=true, Extensions="FM, FRM")]
		FrameMaker_Fmt,
		[FileFormatsAttributes(Category=FileCategories.DesktopPublishing, Visible=true, Extensions="BOOK")]
		FrameMaker_Book_Fmt,
		[FileFormatsAttributes(Category=FileCategories.DesktopPublishing, Visible=true)]
		Maker_Markup_Language_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="MIF")]
		Maker_Interchange_Fmt,
		/// <summary>
		/// Value 143. JPG and JPEG both map here, with the short and long spellings listed side by
		/// side in one string rather than spread over two members.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="JPG, JPEG")]
		JPEG_File_Interchange_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Databases, Visible=true)]
		Reflex_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true)]
		Framework_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true, Extensions="FW3")]
		Framework_II_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Databases, Visible=true, Extensions="DB")]
		Paradox_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="WRI")]
		MS_Windows_Write_Fmt,
		[FileFormatsAttributes(Category=FileCategories.SpreadSheet, Visible=true)]
		Quattro_Pro_DOS_Fmt,
		[FileFormatsAttributes(Category=FileCategories.SpreadSheet, Visible=true, Extensions="WB2, WB3")]
		Quattro_Pro_Win_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Presentation, Visible=true)]
		Persuasion_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="ICO")]
		Windows_Icon_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="CUR")]
		Windows_Cursor_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="MPP")]
		MS_Project_Activity_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="MPP")]
		MS_Project_Resource_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="MPP")]
		MS_Project_Calc_Fmt,
		/// <summary>
		/// Value 157. ZIP is filed under Encapsulation, while the Z, GZ, TAR, BZ2, RAR and 7Z
		/// members use Compressed, so a query on Compressed alone returns neither this member nor
		/// CAB_Fmt or LZH_Fmt.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Encapsulation, Visible=true, Extensions="ZIP")]
		PKZIP_Fmt,
		[FileFormatsAttributes(Category=FileCategories.DesktopPublishing, Visible=true)]
		Quark_Xpress_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Encapsulation, Visible=true, Extensions="ARC, PAK")]
		ARC_PAK_Archive_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="PUB")]
		MS_Publisher_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true)]
		PlanPerfect_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true, Extensions="WPW")]
		WordPerfect_Auxiliary_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="WAV")]
		MS_WAVE_Audio_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="MID, MIDI")]
		MIDI_Audio_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="DXF")]
		AutoCAD_DXF_Binary_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="DXF")]
		AutoCAD_DXF_Text_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Databases, Visible=true, Extensions="DBF")]
		dBase_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="MET")]
		OS_2_PM_Metafile_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true)]
		Lasergraphics_Language_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true)]
		AutoShade_Rendering_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="VDI")]
		GEM_VDI_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true, Extensions="HLP")]
		Windows_Help_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="VW4")]
		Volkswriter_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		Ability_WP_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Databases, Visible=true)]
		Ability_DB_Fmt,
		[FileFormatsAttributes(Category=FileCategories.SpreadSheet, Visible=true)]
		Ability_SS_Fmt,
		[FileFormatsAttributes(Category=FileCategories.CommunicationFormat, Visible=true)]
		Ability_Comm_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true)]
		Ability_Image_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="XY4")]
		XyWrite_Fmt,
		/// <summary>
		/// Value 180. CSV is filed under SpreadSheet rather than Text, so a Text filter does not
		/// include it.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.SpreadSheet, Visible=true, Extensions="CSV")]
		CSV_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="IWA")]
		IBM_Writing_Assistant_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="WS2")]
		WordStar_2000_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="PCL")]
		HP_PCL_Fmt,
		/// <summary>
		/// UNIX_Exe_PreSysV_VAX_Fmt through UNIX_Exe_Bell_5_Fmt (values 184 to 192) are nine
		/// consecutive Executables members with no extension. The three object-file members after
		/// them (193 to 195) go under Other instead.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Executables, Visible=true)]
		UNIX_Exe_PreSysV_VAX_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Executables, Visible=true)]
		UNIX_Exe_Basic_16_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Executables, Visible=true)]
		UNIX_Exe_x86_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Executables, Visible=true)]
		UNIX_Exe_iAPX_286_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Executables, Visible=true)]
		UNIX_Exe_MC68k_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Executables, Visible=true)]
		UNIX_Exe_3B20_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Executables, Visible=true)]
		UNIX_Exe_WE32000_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Executables, Visible=true)]
		UNIX_Exe_VAX_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Executables, Visible=true)]
		UNIX_Exe_Bell_5_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true)]
		UNIX_Obj_VAX_Demand_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true)]
		UNIX_Obj_MS8086_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true)]
		UNIX_Obj_Z8000_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="AU")]
		AU_Audio_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true)]
		NeWS_Font_Fmt,
		/// <summary>
		/// cpio_Archive_CRChdr_Fmt (198) and cpio_Archive_CHRhdr_Fmt (199) are two Compressed
		/// members with no Extensions, so they can only be told apart, or found, by value.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Compressed, Visible=true)]
		cpio_Archive_CRChdr_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Compressed, Visible=true)]
		cpio_Archive_CHRhdr_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Compressed, Visible=true)]
		PEX_Binary_Archive_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true)]
		Sun_vfont_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true)]
		Curses_Screen_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Encapsulation, Visible=true, Extensions="UUE")]
		UUEncoded_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		WriteNow_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true)]
		PC_Obj_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true)]
		Windows_Group_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true, Extensions="TTF")]
		TrueType_Font_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true, Extensions="PIF")]
		Windows_PIF_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Executables, Visible=true, Extensions="COM")]
		MS_COM_Executable_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Compressed, Visible=true, Extensions="HQX")]
		StuffIt_Fmt,
		[FileFormatsAttributes(Category=FileCategories.SpreadSheet, Visible=true)]
		PeachCalc_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Encapsulation, Visible=true)]
		Wang_GDL_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		Q_A_DOS_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="JW")]
		Q_A_Win_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="WPL")]
		WPS_PLUS_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="DCX")]
		DCX_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Encapsulation, Visible=true, Extensions="OLE")]
		OLE_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		EBCDIC_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		DCS_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Encapsulation, Visible=true, Extensions="SHAR")]
		UNIX_SHAR_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true)]
		Lotus_Notes_BitMap_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Lotus, Visible=true, Extensions="CDF")]
		Lotus_Notes_CDF_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Compressed, Visible=true, Extensions="Z")]
		Compress_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Compressed, Visible=true, Extensions="GZ")]
		GZ_Compress_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Compressed, Visible=true, Extensions="TAR")]
		TAR_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="F26")]
		ODIF_FOD26_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="F36")]
		ODIF_FOD36_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		ALIS_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="EVY")]
		Envoy_Fmt,
		/// <summary>
		/// Value 230 and the only member filed under PublishedDocuments.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.PublishedDocuments, Visible=true, Extensions="PDF")]
		PDF_Fmt,
		/// <summary>
		/// Value 231. HQX is also listed on StuffIt_Fmt (210), which is Compressed, while this
		/// member is Encapsulation: one extension, two members, two categories.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Encapsulation, Visible=true, Extensions="HQX")]
		BinHex_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Encapsulation, Visible=true, Extensions="SMTP")]
		SMTP_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Encapsulation, Visible=true, Extensions="EML, MBX")]
		MIME_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		USENET_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="SGML")]
		SGML_Fmt,
		/// <summary>
		/// Value 236. HTM and HTML map here under WebPages, but HTM is also claimed by
		/// Netscape_Bookmark_File_Fmt under Other. XHTML_Fmt, the other WebPages member, lists XML
		/// instead.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.WebPages, Visible=true, Extensions="HTM, HTML")]
		HTML_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="ACT")]
		ACT_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="PNG")]
		PNG_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="AVI")]
		MS_Video_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="ANI")]
		Windows_Animated_Cursor_Fmt,
		[FileFormatsAttributes(Category=FileCategories.TextProgramCode, Visible=true)]
		Windows_CPP_Obj_Storage_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="PAL")]
		Windows_Palette_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true)]
		RIFF_DIB_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="RMI")]
		RIFF_MIDI_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true)]
		RIFF_Multimedia_Movie_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="MPG, MPEG")]
		MPEG_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="MOV, QT")]
		QuickTime_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="AIF, AIFF")]
		AIFF_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="MOD")]
		Amiga_MOD_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="IFF")]
		Amiga_IFF_8SVX_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="VOC")]
		Creative_Voice_Audio_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="FLI")]
		AutoDesk_Animator_FLI_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="FLC")]
		AutoDesk_AnimatorPro_FLC_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Compressed, Visible=true)]
		Compactor_Archive_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="WRL")]
		VRML_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true)]
		QuickDraw_3D_Metafile_Fmt,
		/// <summary>
		/// PGP_Secret_Keyring_Fmt through PGP_ASCII_Signed_Fmt (values 257 to 266) are ten
		/// consecutive PgpEncrypted members. Only the last two list PGP, which OpenPGP_Fmt (363)
		/// also lists, so eight of them have no extension at all.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.PgpEncrypted, Visible=true)]
		PGP_Secret_Keyring_Fmt,
		[FileFormatsAttributes(Category=FileCategories.PgpEncrypted, Visible=true)]
		PGP_Public_Keyring_Fmt,
		[FileFormatsAttributes(Category=FileCategories.PgpEncrypted, Visible=true)]
		PGP_Encrypted_Data_Fmt,
		[FileFormatsAttributes(Category=FileCategories.PgpEncrypted, Visible=true)]
		PGP_Signed_Data_Fmt,
		[FileFormatsAttributes(Category=FileCategories.PgpEncrypted, Visible=true)]
		PGP_SignedEncrypted_Data_Fmt,
		[FileFormatsAttributes(Category=FileCategories.PgpEncrypted, Visible=true)]
		PGP_Sign_Certificate_Fmt,
		[FileFormatsAttributes(Category=FileCategories.PgpEncrypted, Visible=true)]
		PGP_Compressed_Data_Fmt,
		[FileFormatsAttributes(Category=FileCategories.PgpEncrypted, Visible=true)]
		PGP_ASCII_Public_Keyring_Fmt,
		[FileFormatsAttributes(Category=FileCategories.PgpEncrypted, Visible=true, Extensions="PGP")]
		PGP_ASCII_Encoded_Fmt,
		[FileFormatsAttributes(Category=FileCategories.PgpEncrypted, Visible=true, Extensions="PGP")]
		PGP_ASCII_Signed_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true)]
		OLE_DIB_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="RGB")]
		SGI_Image_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true)]
		Lotus_ScreenCam_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="MPEGA")]
		MPEG_Audio_Fmt,
		[FileFormatsAttributes(Category=FileCategories.CommunicationFormat, Visible=true, Extensions="STE")]
		FTP_Software_Session_Fmt,
		/// <summary>
		/// Value 272, with extension HTM under Other, so a file ending in .htm matches both this
		/// member and HTML_Fmt, in different categories.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true, Extensions="HTM")]
		Netscape_Bookmark_File_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="CMX")]
		Corel_Draw_CMX_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="DWG")]
		AutoDesk_DWG_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="WHP")]
		AutoDesk_WHIP_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="DCR")]
		Macromedia_Director_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="RM")]
		Real_Audio_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Executables, Visible=true, Extensions="SYS")]
		MSDOS_Device_Driver_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="DSF")]
		Micrografx_Designer_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="SVF")]
		SVF_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="AW")]
		Applix_Words_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Presentation, Visible=true, Extensions="AG")]
		Applix_Graphics_Fmt,
		/// <summary>
		/// Values 283 to 285 all list MDB under MsOffice, as does MS_Access_2000_Fmt (324).
		/// MS_Access_2007_Fmt (402) lists no extension, so an MDB lookup reaches four members and
		/// never that last one.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="MDB")]
		MS_Access_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="MDB")]
		MS_Access_95_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="MDB")]
		MS_Access_97_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Encapsulation, Visible=true, Extensions="BIN")]
		MacBinary_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Encapsulation, Visible=true)]
		Apple_Single_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Encapsulation, Visible=true)]
		Apple_Double_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="EMF")]
		Enhanced_Metafile_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true)]
		MS_Office_Drawing_Fmt,
		/// <summary>
		/// Value 291. XML is also listed by IS_XML_Fmt (Text), MS_Word_XML_Fmt and MS_Excel_XML_Fmt
		/// (MsOffice) and XHTML_Fmt (WebPages), so the extension alone leaves five candidates
		/// spread over three categories.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="XML")]
		XML_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="DVI")]
		DeVice_Independent_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="UNI")]
		Unicode_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Lotus, Visible=true, Extensions="WK1")]
		Lotus_123_Worksheet_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Lotus, Visible=true, Extensions="FM3")]
		Lotus_123_Format_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Lotus, Visible=true, Extensions="WK1")]
		Lotus_123_97_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Lotus, Visible=true, Extensions="LWP")]
		Lotus_Word_Pro_96_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Lotus, Visible=true, Extensions="LWP")]
		Lotus_Word_Pro_97_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Presentation, Visible=true)]
		Freelance_DOS_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Presentation, Visible=true, Extensions="PRE")]
		Freelance_Win_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Presentation, Visible=true, Extensions="PRS")]
		Freelance_OS2_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Presentation, Visible=true, Extensions="PRZ")]
		Freelance_96_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Presentation, Visible=true, Extensions="PRZ")]
		Freelance_97_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="DOC")]
		MS_Word_95_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="DOC")]
		MS_Word_97_Fmt,
		/// <summary>
		/// Excel_Fmt through Excel_97_Fmt (values 306 to 310) all list XLS under MsOffice, and
		/// Excel_2000_Fmt (322) later joins them with the same pair.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="XLS")]
		Excel_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="XLS")]
		Excel_Chart_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="XLS")]
		Excel_Macro_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="XLS")]
		Excel_95_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="XLS")]
		Excel_97_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Presentation, Visible=true, Extensions="XFD, XFDL")]
		Corel_Presentations_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Presentation, Visible=true)]
		Harvard_Graphics_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Presentation, Visible=true, Extensions="CH3, CHT")]
		Harvard_Graphics_Chart_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Presentation, Visible=true, Extensions="SY3")]
		Harvard_Graphics_Symbol_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Presentation, Visible=true)]
		Harvard_Graphics_Cfg_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Presentation, Visible=true)]
		Harvard_Graphics_Palette_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Lotus, Visible=true)]
		Lotus_123_R9_Fmt,
		[FileFormatsAttributes(Category=FileCategories.SpreadSheet, Visible=true, Extensions="AS")]
		Applix_Spreadsheets_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="PWD, DOC")]
		MS_Pocket_Word_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true)]
		MS_DIB_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="DOC")]
		MS_Word_2000_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="XLS")]
		Excel_2000_Fmt,
		/// <summary>
		/// Value 323, filed under MsOffice, whereas PowerPoint_Win_Fmt through PowerPoint_97_Fmt
		/// (values 117 to 120) are filed under Presentation. A filter on either category alone
		/// returns only part of the PPT members.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="PPT")]
		PowerPoint_2000_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="MDB, MPP")]	//	NOTE: MPP is not supported in the inspection, only for the signature
		MS_Access_2000_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="MPP")]
		MS_Project_4_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="MPP")]
		MS_Project_41_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="MPP")]
		MS_Project_98_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="FFF")]
		Folio_Flat_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="HWP")]
		HWP_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		ICHITARO_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="XML")]
		IS_XML_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="OA2, OA3")]
		Oasys_Fmt,
		/// <summary>
		/// PBM, PGM and PPM each have an ASCII and a binary member (values 333 to 338), and only
		/// PGM_BIN_Fmt (336) lists an extension, so the other five are reachable by value only.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true)]
		PBM_ASC_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true)]
		PBM_BIN_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true)]
		PGM_ASC_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="PGM")]
		PGM_BIN_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true)]
		PPM_ASC_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true)]
		PPM_BIN_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="XBM")]
		XBM_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="XPM")]
		XPM_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="FPX")]
		FPX_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="PCD")]
		PCD_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="VSD")]
		MS_Visio_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="MPP")]
		MS_Project_2000_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MicrosoftOutlook, Visible=true, Extensions="MSG")]
		MS_Outlook_Fmt,
		/// <summary>
		/// ELF_Relocatable_Fmt (346) and ELF_Dynamic_Lib_Fmt (348) are filed under Other, while
		/// ELF_Executable_Fmt (347) between them is under Executables, so a filter on Executables
		/// keeps only the middle one of the three.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true, Extensions="O")]
		ELF_Relocatable_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Executables, Visible=true)]
		ELF_Executable_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true, Extensions="SO")]
		ELF_Dynamic_Lib_Fmt,

		//	7.0 RC 01
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="XML")]
		MS_Word_XML_Fmt,
		/// <summary>
		/// Value 350. The comment line above MS_Word_XML_Fmt leaves the count running, so that
		/// member is 349, directly after ELF_Dynamic_Lib_Fmt at 348.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="XML")]
		MS_Excel_XML_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="VDX")]
		MS_Visio_XML_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="SXW, ODT")]
		SO_Text_XML_Fmt,
		[FileFormatsAttributes(Category=FileCategories.SpreadSheet, Visible=true, Extensions="SXC, ODS")]
		SO_Spreadsheet_XML_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Presentation, Visible=true, Extensions="SXI, SXP, ODP")]
		SO_Presentation_XML_Fmt,
		[FileFormatsAttributes(Category=FileCategories.WebPages, Visible=true, Extensions="XML")]
		XHTML_Fmt,
		/// <summary>
		/// Value 356, the second MicrosoftOutlook member after MS_Outlook_Fmt (345); TNEF_Fmt (378)
		/// and MHT_Fmt (395) join the same category later.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.MicrosoftOutlook, Visible=true, Extensions="PST")]
		MS_OutlookPST_Fmt,

		//	7.0 RC 02
		[FileFormatsAttributes(Category=FileCategories.Compressed, Visible=true, Extensions="RAR")]
		RAR_Fmt,

		//	7.0 RC
		[FileFormatsAttributes(Category=FileCategories.Lotus, Visible=true, Extensions="NSF")]
		Lotus_Notes_NSF_Fmt,
		/// <summary>
		/// Value 359. RAR_Fmt and Lotus_Notes_NSF_Fmt, declared under the comment lines above, take
		/// 357 and 358.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="SWF")]
		Macromedia_Flash_Fmt,

		/// <summary>
		/// Value 360, with two extensions. MS_Excel_2007_Fmt and MS_PPT_2007_Fmt list two and
		/// three, and the macro-enabled members that follow (366 to 368) use extensions of their
		/// own, so here the extension does separate these six members.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="DOCX, DOTX")]
		MS_Word_2007_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="XLSX, XLTX")]
		MS_Excel_2007_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="PPTX, POTX, PPSX")]
		MS_PPT_2007_Fmt,
		[FileFormatsAttributes(Category=FileCategories.PgpEncrypted, Visible=true, Extensions="PGP")]
		OpenPGP_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="DGN")]
		Intergraph_V7_DGN_Fmt,
		/// <summary>
		/// Intergraph_V7_DGN_Fmt (364) and this member (365) share DGN and VectorGraphic, so only
		/// their values tell them apart.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="DGN")]
		MicroStation_V8_DGN_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="DOCM, DOTM")]
		MS_Word_Macro_2007_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="XLSM, XLTM, XLAM")]
		MS_Excel_Macro_2007_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="PPTM, POTM, PPSM")]
		MS_PPT_Macro_2007_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Encapsulation, Visible=true, Extensions="LZH, LHA")]
		LZH_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="XLSB")]
		Office_2007_Fmt,

		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="XPS")]
		MS_XPS_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Lotus, Visible=true, Extensions="DXL")]
		Lotus_Domino_DXL_Fmt,

		/// <summary>
		/// Value 373. ODT and SXW are also listed by SO_Text_XML_Fmt (352), in the opposite order,
		/// and ODS and SXC overlap the same way between ODF_Spreadsheet_Fmt and
		/// SO_Spreadsheet_XML_Fmt (353). Each of those extensions therefore points at two members
		/// in the same category.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="ODT, SXW, STW")]
		ODF_Text_Fmt,
		[FileFormatsAttributes(Category=FileCategories.SpreadSheet, Visible=true, Extensions="ODS, SXC, STC")]
		ODF_Spreadsheet_Fmt,
		/// <summary>
		/// Value 375. SXD and ODG also appear on ODF_Drawing_Fmt (392), which is filed under Text,
		/// and SXI and ODP on SO_Presentation_XML_Fmt (354). A Presentation filter therefore leaves
		/// out ODF_Drawing_Fmt even though their extensions overlap.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Presentation, Visible=true, Extensions="SXD, SXI, ODG, ODP")]
		ODF_Presentation_Fmt,

		
		[FileFormatsAttributes(Category=FileCategories.Executables, Visible=true, Extensions="ONM")]
		Legato_Extender_ONM_Fmt,

		/// <summary>
		/// Value 377 and the only member filed under FileCategories.Unknown. It is a different
		/// value from Unknown_Fmt (0), so a test for an unknown format has to name whichever of the
		/// two, or both, it means.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Unknown, Visible=true)]
		bin_Unknown_Fmt,
		
		[FileFormatsAttributes(Category=FileCategories.MicrosoftOutlook, Visible=true)]
		TNEF_Fmt,

		/// <summary>
		/// CADAM_Drawing_Fmt (379) and CADAM_Drawing_Overlay_Fmt (380) introduce the CAD category,
		/// which only CATIA_Fmt (390) uses again. Other drawing members, such as the DGN and DWG
		/// ones, stay under VectorGraphic.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.CAD, Visible=true, Extensions="CDD")]
		CADAM_Drawing_Fmt,
		[FileFormatsAttributes(Category=FileCategories.CAD, Visible=true, Extensions="CDO")]
		CADAM_Drawing_Overlay_Fmt,

		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="NUR")]
		NURSTOR_Drawing_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="HPG")]
		HP_GLP_Fmt,

		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="ASF")]
		ASF_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="WMA")]
		WMA_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="WMV")]
		WMV_Fmt,

		[FileFormatsAttributes(Category=FileCategories.CommunicationFormat, Visible=true, Extensions="EMX")]
		EMX_Fmt,

		[FileFormatsAttributes(Category=FileCategories.Compressed, Visible=true, Extensions="7Z")]
		Z7Z_Fmt,

		/// <summary>
		/// Value 388. XLSB is also listed by Office_2007_Fmt (370), both under MsOffice, so
		/// extension and category together still leave two candidates.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="XLSB")]
		MS_Excel_Binary_2007_Fmt,

		[FileFormatsAttributes(Category=FileCategories.Encapsulation, Visible=true, Extensions="CAB")]
		CAB_Fmt,

		[FileFormatsAttributes(Category=FileCategories.CAD, Visible=true, Extensions="CAT")]
		CATIA_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="DAT")]
		YIM_Fmt,

		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="SXD, SXI, ODG")]
		ODF_Drawing_Fmt,

		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="CEB")]
		Founder_CEB_Fmt,

		[FileFormatsAttributes(Category=FileCategories.SpreadSheet, Visible=true, Extensions="QPW")]
		QPW_Fmt,

		[FileFormatsAttributes(Category=FileCategories.MicrosoftOutlook, Visible=true, Extensions="MHT")]
		MHT_Fmt,

		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="MDI")]
		MDI_Fmt,

		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="GRV")]		//Microsoft Groove Document
		GRV_Fmt,

		/// <summary>
		/// IWWP_Fmt, IWSS_Fmt and IWPG_Fmt (values 398 to 400) each pair their own extension with
		/// GZ, which GZ_Compress_Fmt also lists. A .gz file therefore matches four members in four
		/// categories: Text, SpreadSheet, Presentation and Compressed.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="PAGES, GZ")]
		IWWP_Fmt,
		[FileFormatsAttributes(Category=FileCategories.SpreadSheet, Visible=true, Extensions="NUMBERS, GZ")]
		IWSS_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Presentation, Visible=true, Extensions="KEY, GZ")]
		IWPG_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true, Extensions="BKF")]
		BKF_Fmt,		//Backup file
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true)]
		MS_Access_2007_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Databases, Visible=true)]
		ENT_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true)]
		DMG_Fmt,		//	Mac OS X image file
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true)]
		CWK_Fmt,		//Mac Appleworks document
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="OO3")]
		OO3_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="OPML")]
		OPML_Fmt,		//OPML - Outline Processor Markup Language
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="GRAFFLE")]
		Omni_Graffle_XML_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Image, Visible=true, Extensions="PSD")]		//Adobe Photoshop image
		PSD_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true)]
		Apple_Binary_PList_Fmt,		//	Apple .PLIST Binary
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true)]
		Apple_iChat_Fmt,		//Instant messaging file , (GetSmart V7.0 / 07)
		[FileFormatsAttributes(Category=FileCategories.Text, Visible=true, Extensions="OOUTLINE")]
		OOUTLINE_Fmt,		//OpenOffice outline
		[FileFormatsAttributes(Category=FileCategories.Compressed, Visible=true, Extensions="BZ2")]
		BZIP2_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true, Extensions="ISO")]
		ISO_Fmt,		//ISO image
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="XDW")]		//	DocuWorks image
		DocuWorks_Fmt,
		/// <summary>
		/// Value 416. RM is also listed by Real_Audio_Fmt (277), both under Multimedia, so the pair
		/// differs only in value and in RA appearing here alone.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="RM, RA")]		//	Real/Real Video
		RealMedia_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Multimedia, Visible=true, Extensions="AC3")]	//	AC3 sound file
		AC3Audio_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true, Extensions="NEF")]		//	Nikon raw digital camera
		NEF_Fmt,
		[FileFormatsAttributes(Category=FileCategories.VectorGraphic, Visible=true, Extensions="SLDASM, SLDPRT, SLDDRW")]	//	SolidWorks image
		SolidWorks_Fmt,
		/// <summary>
		/// Value 420, listing XFDL and XFD. Corel_Presentations_Fmt (311) lists the same two in the
		/// other order under Presentation, while this member is under TextProgramCode, so each of
		/// the two extensions reaches two members in different categories.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.TextProgramCode, Visible=true, Extensions="XFDL, XFD")]			//	XFDL
		XFDL_Fmt,
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true)]
		Apple_XML_PList_Fmt,		//	Apple .PLIST XML
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true, Extensions="ONE")]		//	Microsoft OneNote
		OneNote_Fmt,
		/// <summary>
		/// Value 423, hidden like PC_Library_Fmt. It keeps a slot inside the numbered run, so it
		/// cannot be removed or moved without renumbering Dicom_Fmt through Hl7_Fmt.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=false)]
		IFilter_Fmt,		//internal - used for IFilter abstraction
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true, Extensions="DCM")]
		Dicom_Fmt,		//DICOM - medical images
		[FileFormatsAttributes(Category=FileCategories.Compressed, Visible=true, Extensions="E01, L01")]
		EnCase_Fmt,		//	EnCase evidence file
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true, Extensions="SHS")]		//Windows shell file
		Scrap_Fmt,		//	.shs (AKA "Windows Scrap file", " Windows clipboard file")


		/// <summary>
		/// Value 427 with no Extensions, unlike the MPP members above, so an MPP lookup never
		/// yields it. MS_Publisher_98_Fmt (428) likewise lacks the PUB that MS_Publisher_Fmt lists.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true)]
		MS_Project_2007_Fmt,
		[FileFormatsAttributes(Category=FileCategories.MsOffice, Visible=true)]
		MS_Publisher_98_Fmt,

		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true, Extensions="DBB")]
		Skype_Fmt,
		/// <summary>
		/// Value 430, the highest implicit value and one below Max_Fmt, which therefore equals the
		/// count of members from Unknown_Fmt to here (431). A new member placed after this one and
		/// before Max_Fmt would also get 431, leaving two names for one value, so Enum.ToString and
		/// Enum.GetName could return either; raising Max_Fmt along with the addition keeps that
		/// count intact.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.Other, Visible=true)]	//	external support
		Hl7_Fmt,
	
		// Do not add formats after this line, unless you change Max_Fmt.
		[FileFormatsAttributes(Visible=false)]
		Max_Fmt = 431,

		/// <summary>
		/// Value 10000, set explicitly so it lies far above Max_Fmt; any comparison of the form
		/// value &lt; Max_Fmt leaves it out. A cast such as (FileFormats)432 yields a value with no
		/// name, whose ToString is just 432, and a member added directly after Folder without its
		/// own value would take 10001.
		/// </summary>
		[FileFormatsAttributes(Visible=false)]
		Folder   = 10000,
		/// <summary>
		/// Value 50000 and the only member under EncryptedFiles, separate from the PgpEncrypted
		/// group. Being explicit, it never moves when members are added before Max_Fmt, and a
		/// member appended after it without its own value would become 50001.
		/// </summary>
		[FileFormatsAttributes(Category=FileCategories.EncryptedFiles, Visible=true, Extensions="SCB")]
		Scrambls_Fmt = 50000		// Scrambls
	}

}//namespace
