// Stand-in for the NuGet package MahApps.Metro.IconPacks, which the package registry here does
// not serve. The glyphs are art that is not part of this project: the icon is a blank placeholder
// of the icon's size. On a machine that has the real package, reference it instead of this project.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]

namespace MahApps.Metro.IconPacks
{
    public enum PackIconFontAwesomeKind
    {
        CogSolid,
        PlusCircleSolid,
        SyncSolid,
        InfoCircleSolid,
        EditSolid,
        TrashAltSolid,
        UndoSolid,
        TimesCircleSolid
    }

    public class PackIconFontAwesome : Control
    {
        public PackIconFontAwesome()
        {
            Width = 16;
            Height = 16;
        }

        public PackIconFontAwesomeKind Kind { get; set; }
    }
}
