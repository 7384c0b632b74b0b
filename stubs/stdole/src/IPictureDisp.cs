/*
 * Stand-in for stdole (OLE automation), part of the Outlook host stand-in: only the picture
 * interface that command-bar buttons take. Nothing on Linux makes OLE pictures; the host shows
 * a button's caption.
 */
namespace stdole
{
    public interface IPictureDisp
    {
        int Handle { get; }
        int Type { get; }
        int Width { get; }
        int Height { get; }
    }
}
