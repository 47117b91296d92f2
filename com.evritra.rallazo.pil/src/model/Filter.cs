/*
 * Internal list of filter options: none, or Gaussian and Savitzky-Golay variants.
 */
namespace com.evritra.rallazo.pil.model
{
    internal enum Filter
    {
        NONE,
        GAUSSIAN_5,
        GAUSSIAN_11,
        SAVITZKY_GOLAY_5,
        SAVITZKY_GOLAY_11
    }
}
