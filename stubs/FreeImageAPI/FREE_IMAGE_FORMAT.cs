// Stand-in for FreeImage.NET (FreeImageNET.dll), which no package registry serves: only the enum
// FREE_IMAGE_FORMAT that the client's Program.FreeImage_Message names (a few of FreeImage's values).
namespace FreeImageAPI
{
    public enum FREE_IMAGE_FORMAT
    {
        FIF_UNKNOWN = -1,
        FIF_BMP = 0,
        FIF_ICO = 1,
        FIF_JPEG = 2,
        FIF_PNG = 13,
        FIF_GIF = 25
    }
}
