/*
 * Handles an upload request by writing the first uploaded file to a temporary storage path, or
 * sends a file-not-found error when the request carries no files.
 */
using Belbeno.Oik.Web.Resources;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.Storage;
using Belbeno.Oik.Web.Util;
using System.IO;

namespace Belbeno.Oik.Web.Endpoints.Storage;

/// <summary>
/// Сохраняет первый загруженный файл как временный файл.
/// </summary> 
public class UploadTempFileEndpoint : OikEndpointWithoutResponse<EmptyEndpointRequest>
{
    public override void Configure()
    {
        Configure(new UploadTempFileData());
        AllowFileUploads(dontAutoBindFormData: false);
    }

    public override async Task HandleAsync(EmptyEndpointRequest request, CancellationToken ct)
    {
        if (Files.Count == 0)
        {
            AddError(L.StorageError_FileNotFound);
            await Send.ErrorsAsync(cancellation: ct);
            return;
        }
        // Only the first file is saved, and any further uploaded files are ignored.
        var f = Files[0];
        string dest = StorageUtil.EnsureTempFilePath(f.Name);
        // FileMode.Create overwrites any existing file at that path.
        await using var fs = new FileStream(dest, FileMode.Create);
        await f.CopyToAsync(fs, ct);
    }
}
