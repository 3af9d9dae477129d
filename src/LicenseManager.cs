/*
 * Drives license activation for a window. The view model starts with a license that holds this
 * machine's code and has the same start and end time, and it exposes commands to copy the code,
 * open a link, close the main window or activate. Activation posts the license as JSON to a
 * license server, decrypts the plain-text reply with AesEncryption and deserializes it back into a
 * License. A reply that is still valid is re-encrypted to License.bin and the user is offered a
 * restart; every other outcome ends in a message box. IsBusy is set around the request and is
 * exposed inverted.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using StaticResource;

namespace LicenseManager
{
    [System.Serializable]
    public class License
    {
        /// <summary>
        /// System.Text.Json skips fields unless they are marked, so this attribute is what puts the
        /// machine code into the posted and stored JSON.
        /// </summary>
        [System.Text.Json.Serialization.JsonInclude]
        public string uuid = string.Empty;
        public System.DateTime StartDateTime { get; set; }
        public System.DateTime EndDateTime { get; set; }
        /// <summary>
        /// A license that ends exactly now already counts as expired. Both computed properties use
        /// local time, so RemainingTime goes negative after the end date.
        /// </summary>
        public bool IsExpired => this.EndDateTime <= System.DateTime.Now;
        public TimeSpan RemainingTime => this.EndDateTime - System.DateTime.Now;
    }

    public class LicenseManagerViewModel : INotifyPropertyChanged
    {
        private bool _IsBusy;

        public ICommand CopyCodeCommand { get; set; }
        public ICommand OpenHyperlinkCommand { get; set; }
        public ICommand ActivateCommand { get; set; }
        public ICommand SkipCommand { get; set; }
        public License license { get; set; }
        public bool IsBusy
        {
            // The getter returns the inverse of the stored flag: after IsBusy = true, reading
            // IsBusy gives false.
            get => !this._IsBusy; set
            {
                this._IsBusy = value;
                this.OnPropertyChanged("IsBusy");
            }
        }

        public LicenseManagerViewModel()
        {
            // Copies the hex machine code, which the user sends to the license provider.
            this.CopyCodeCommand = new RelayCommand<object>((p) => { return true; }, (p) => { Clipboard.SetText(this.license.uuid); });
            // The parameter's ToString is opened through the shell, so a URL goes to the default
            // handler. A null parameter throws, and RelayCommand shows that in a message box.
            this.OpenHyperlinkCommand = new RelayCommand<object>((p) => { return true; }, (p) => { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = p.ToString(), UseShellExecute = true }); });
            this.SkipCommand = new RelayCommand<object>((p) => { return true; }, (p) =>
            {
                // Closes only the first open MainWindow; with none open, nothing happens.
                var mainWindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
                if (mainWindow is not null) mainWindow.Close();
            });
            this.ActivateCommand = new RelayCommandAsync<object>((p) => { return true; }, async (p) => { await this.VerifyTokenHandlerAsync(); });
            // Start and end are both now, so this license reads as expired from its first check
            // until the server returns a later end date.
            license = new License { uuid = ComputerInfo.uuid, StartDateTime = DateTime.Now, EndDateTime = DateTime.Now };
        }

        /// <summary>
        /// Called only through ActivateCommand; every exception inside is caught below and shown,
        /// so none reaches the command.
        /// </summary>
        private async Task VerifyTokenHandlerAsync()
        {
            try
            {
                this.IsBusy = true;
                // Accepts the server certificate only when there are no policy errors; for chain
                // errors, each status is written to debug output. A rejection makes the POST
                // throw, which ends in the catch below.
                var handler = new HttpClientHandler()
                {
                    ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) =>
                    {
                        if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                        {
                            System.Diagnostics.Debug.WriteLine("SSL certificate is valid.");
                            return true;
                        }
                        else if (sslPolicyErrors.HasFlag(System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors))
                        {
                            System.Diagnostics.Debug.WriteLine("SSL certificate has chain errors.");
                            if (chain != null)
                            {
                                foreach (X509ChainStatus status in chain.ChainStatus)
                                {
                                    System.Diagnostics.Debug.WriteLine("Chain error: " + status.StatusInformation);
                                }
                            }
                            return false;
                        }
                        else
                        {
                            System.Diagnostics.Debug.WriteLine("SSL certificate validation failed.");
                            return false;
                        }
                    }
                };
                using (var client = new HttpClient(handler))
                {
                    // API endpoint
                    string url = Environment.GetEnvironmentVariable("LICENSE_SERVER_URL") ?? "https://license-server.example/";
                    if (license == null) throw new InvalidDataException("Data Error: license");
                    // Create request data
                    var response = await client.PostAsJsonAsync(url, license);

                    // Check if the response is successful
                    if (response.IsSuccessStatusCode)
                    {
                        // Parse response content
                        string result = await response.Content.ReadAsStringAsync();
                        Console.WriteLine("response: " + result);

                        // Get content type
                        var contentType = response.Content.Headers.ContentType;
                        // A reply without a Content-Type header is treated as an error.
                        if (contentType == null)
                        {
                            throw new InvalidDataException("MediaType: NUll");
                        }
                        Console.WriteLine("Content-Type: " + contentType.MediaType);
                        if (contentType.MediaType != "text/plain" && contentType.MediaType != "application/json")
                        {
                            throw new InvalidDataException("MediaType: " + contentType.MediaType);
                        }

                        // A reply typed application/json passes the check above but is still
                        // rejected here, with the body as the message; only text/plain goes on to
                        // decryption.
                        if (contentType.MediaType != "text/plain") throw new InvalidDataException("HttpClient Error: " + result);
                        // The body must be base64 of salt, IV and ciphertext made with the default
                        // password. Invalid base64 or a too-short body throws and lands in the
                        // catch.
                        string resultDecrypt = AesEncryption.DecryptFromString(result);
                        if (resultDecrypt == null) throw new Exception("HttpClient Error: " + result);
                        // The field is replaced by the server's license even when that result is
                        // null or expired.
                        license = JsonSerializer.Deserialize<License>(resultDecrypt);
                        // Only a non-null license whose end date is still ahead is saved; a null
                        // or expired one falls through to the message asking the user to send the
                        // code.
                        if (license?.IsExpired == false)
                        {
                            // The license is stored as encrypted UTF-8 JSON in License.bin
                            // relative to the current directory, replacing any earlier file.
                            byte[] SerializeLicenseToBinary = JsonSerializer.SerializeToUtf8Bytes(license);
                            AesEncryption.EncryptToFile(SerializeLicenseToBinary, "License.bin");
                            MessageBoxResult dialog = MessageBox.Show("The license has been activated. Please restart the application to continue.", "License activated successfully:", MessageBoxButton.YesNo);
                            if (dialog == MessageBoxResult.Yes)
                            {
                                // Yes starts a new instance of this executable before shutting
                                // down. No leaves the app running with the activated license in
                                // memory.
                                if (Environment.ProcessPath is not null) System.Diagnostics.Process.Start(Environment.ProcessPath);
                                Application.Current.Shutdown();
                            }
                        }
                        else
                        {
                            MessageBox.Show("Please send this code to the license provider to activate this license.", "Please activate the license:", MessageBoxButton.OK);
                        }
                    }
                    else
                    {
                        // A non-success status code becomes an error carrying the status name, for
                        // example NotFound.
                        throw new Exception("HttpClient Error: " + response.StatusCode.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error:", MessageBoxButton.OK);
            }
            // Runs after both success and a caught failure, clearing the busy flag.
            this.IsBusy = false;
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is given; IsBusy passes
        /// its name explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
