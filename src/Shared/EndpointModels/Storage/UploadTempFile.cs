/*
 * Describes the POST endpoint api/storage/upload-temp-file, which is sent with an empty request
 * and expects no response model.
 */
namespace Belbeno.Oik.Web.Shared.EndpointModels.Storage;

public class UploadTempFileData : EndpointWithoutResponseData<EmptyEndpointRequest>
{
    public UploadTempFileData()
    {
        HttpMethod = HttpMethod.Post;
        Route = "api/storage/upload-temp-file";
    }
}
