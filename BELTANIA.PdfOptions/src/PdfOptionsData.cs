namespace BELTANIA.PdfOptions {
  /// <summary>
  /// The user's PDF report options, as the report page builders read them.
  /// </summary>
  public class PdfOptionsData {
    /// <summary>
    /// Left, top, right and bottom page margins in PDF points (portrait order).
    /// </summary>
    public decimal[] MARGINS { get; set; } = new decimal[] { 36, 36, 36, 36 };
    /// <summary>
    /// "Do not number pages" switches page numbering off.
    /// </summary>
    public string PGNOOPTION { get; set; } = "";
    public decimal STARTPGNO { get; set; } = 1;
    public bool INCLPGNOONPG1 { get; set; } = true;
    public bool SUPPHEAD_BOX_SHADE { get; set; }
    public bool SUPPGRIDLINES { get; set; }
    public bool INCLCURRDT { get; set; }
    public bool INCLCURRTIME { get; set; }
    public bool INCLSYSRELNO { get; set; }
    /// <summary>
    /// "Left", "Right", or centered for any other value.
    /// </summary>
    public string FOOTERJUST { get; set; } = "Center";
    /// <summary>
    /// "Below 1-line Footer" or "After 1-line Footer": where the one-line footer goes relative to
    /// the multi-line footer text.
    /// </summary>
    public string MLFOOTPOS { get; set; } = "Below 1-line Footer";
    public string[] MLFOOTTEXT { get; set; } = new string[0];
  }
}
