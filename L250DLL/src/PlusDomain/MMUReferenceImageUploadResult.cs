/*
 * Result codes for a reference image upload: 0 means verified, and every error is negative.
 */
namespace PlusDomain;

public enum MMUReferenceImageUploadResult
{
    FACE_VERIFIED_OK = 0,
    ERROR_BAD_IMAGE = -1,
    ERROR_NO_FACES = -2,
    ERROR_COULDNT_TRANSFER = -3,
    ERROR_MULTIPLE_FACES = -4
}
