/*
 * Recognition engine choices; Microsoft is an alias equal to Microsoft_Win_8.
 */
namespace com.evritra.rallazo.pil.model
{
    public enum RecoEngine
    {
        Microsoft_Win_8,
        Microsoft_XP_Tablet,
        GardeTix,
        Hanvon,
        SvrV3,
        Microsoft = Microsoft_Win_8
    }
}
