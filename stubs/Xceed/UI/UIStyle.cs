// Stand-in for Xceed's UIStyle and Margins (Xceed.UI; paid library): the visual theme names the
// product picks (the stand-in draws every theme with the plain WinForms look) and cell paddings.
namespace Xceed.UI
{
    public enum UIStyle
    {
        System,
        Standard2007,
        WindowsXP,
        XPExplorer,
        Office11,
        Office2003,
        MSOffice2003,
        OfficeXP,
        Office2007,
        Office2007Blue,
        Office2010,
        SSMInspired,
        Style2003,
        UI2003,
    }

    /// <summary>Space kept free inside a cell, the same on every side.</summary>
    public class Margins
    {
        internal readonly int All;

        public Margins(int all)
        {
            All = all;
        }
    }
}
