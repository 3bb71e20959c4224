/*
 * Downloads the signed-in employee's profile image into the app cache directory and uploads a
 * replacement photo. LoadImageToFile reads the session from AuthenticationService and fetches the
 * image once. It keeps the written path, so later calls return that path until reload is true or
 * Invalidate clears it. Save posts new JPEG bytes as multipart form data together with the company
 * id and session token.
 */
using System.Net.Http.Headers;
using Microsoft.Maui.Storage;
using static ObsaLia.Api;

namespace ObsaLia.Services
{
    public class EmployeeImageService
    {
        readonly HttpClient httpClient;

        /// <summary>
        /// Service used to get session and application data
        /// </summary>
        readonly AuthenticationService authenticationService;

        /// <summary>
        /// Flag to watch for preemptive preloading of data
        /// </summary>
        private bool loaded = false;

        /// <summary>
        /// Path at which image is stored
        /// </summary>
        private string filePath;

        public EmployeeImageService(HttpClient httpClient, AuthenticationService authenticationService)
        {
            this.httpClient = httpClient;
            this.authenticationService = authenticationService;
        }

        /// <summary>
        /// Clears the cached state, so the next LoadImageToFile call fetches from the server even
        /// when reload is false.
        /// </summary>
        public void Invalidate()
        {
            this.loaded = false;
            this.filePath = null;
        }
        /// <summary>
        /// Returns the local path of the downloaded image. When the response carries no image data,
        /// it returns the previously stored path instead, which is null if nothing was ever
        /// written.
        /// </summary>
        public async Task<string> LoadImageToFile(bool reload)
        {
            if (this.loaded && !reload)
            {
                return filePath;
            }

            // Throws before any request is made when no session is stored.
            AuthenticationEndpointResponse sessionData = this.authenticationService.sessionResponse ?? throw new Exception("Session not found");

            GetProfileImageRequest request = new GetProfileImageRequest(sessionData.companyId, sessionData.sessionToken);

            try 
            {
                GetProfileImageResponse response = await GetFromEndpoint<GetProfileImageRequest, GetProfileImageResponse>(httpClient, Endpoint.getProfileImage, request, this.authenticationService);
                // Marked as loaded as soon as the request succeeds, so an employee without an
                // image is not fetched again. Later calls then get null or the earlier path.
                this.loaded = true;

                if (response.profileImage == null || response.profileImage.data == null)
                    return filePath;
                // The file name joins employeeOid and the image guid, e.g. 42_abc.jpg for employee
                // 42 and guid abc. A new guid therefore produces a new file name rather than
                // reusing an old one.
                string localFilePath = Path.Combine(FileSystem.CacheDirectory, $"{sessionData.employeeOid}_{response.profileImage.guid}.jpg");

                using (FileStream localFileStream = File.OpenWrite(localFilePath))
                {
                    await localFileStream.WriteAsync(response.profileImage.data);
                    // The path is stored only after the bytes are written, so a failed write
                    // leaves the earlier path in place while loaded is already true.
                    this.filePath = localFilePath;
                    return localFilePath;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Uploads the bytes as the employee photo. The part is labelled image/jpeg and named
        /// image.jpg whatever the bytes hold.
        /// </summary>
        public async Task Save(byte[] bytes)
        {
            AuthenticationEndpointResponse authData = this.authenticationService.sessionResponse ?? throw new Exception("Missing session data");

            using (MultipartFormDataContent multipartContent = new MultipartFormDataContent())
            {
                // MultipartFormDataContent sets its own multipart content type with a boundary
                // parameter. Only the media type is overwritten here, so the boundary stays.
                if (multipartContent.Headers.ContentType != null)
                {
                    multipartContent.Headers.ContentType.MediaType = "multipart/form-data";
                }
                multipartContent.Add(new StringContent(authData.companyId.ToString()), "companyId");
                multipartContent.Add(new StringContent(authData.sessionToken), "sessionToken");

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    memoryStream.Write(bytes, 0, bytes.Length);
                    // Rewinds to the start so StreamContent sends every byte; left at the end
                    // after Write, the part would be empty.
                    memoryStream.Position = 0;

                    StreamContent imageStreamContent = new StreamContent(memoryStream);
                    imageStreamContent.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
                    multipartContent.Add(imageStreamContent, "employeeImageFile", "image.jpg");

                    try 
                    {
                        // A rejected upload (an error status) throws; the cached image is not
                        // invalidated here.
                        (await this.httpClient.PostAsync(Endpoint.setEmployeePhoto, multipartContent)).EnsureSuccessStatusCode();
                    }
                    catch
                    {
                        throw;
                    }
                }
            }
        }

    }
}
