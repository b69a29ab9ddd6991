/*
 * Posts a new ticket to the Freshdesk v2 tickets endpoint with HttpWebRequest. It uses the static
 * DomainName and APIKey, which must be set before any call, because an empty value throws before a
 * request is built. Both CreateTicket overloads normalise type and priority. They then send either
 * a JSON body or, when an attachment path is given, a multipart/form-data body built by hand
 * through the private write helpers. Finally they read the response and turn it into text: one
 * overload returns it in a FreshDeskResponse, the other through an out parameter plus a bool.
 * Because the key and domain are static, every caller in the process shares one value of each.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace Jaldatia.CustomerService.Freshdesk
{
    public static class FreshdeskCaller
    {
        /// <summary>
        /// Empty by default, so a caller must assign a key before CreateTicket or it throws;
        /// FreshdeskFacade sets it on every call.
        /// </summary>
        public static string APIKey { get; set; } = string.Empty;

        /// <summary>
        /// This is the subdomain used to build APIPath, and an empty value makes CreateTicket
        /// throw.
        /// </summary>
        public static string DomainName { get; set; } = "norrorel";

        /// <summary>
        /// Rebuilt on every read, so a change to DomainName applies to the next request.
        /// </summary>
        public static string APIPath
        {
            get { return "https://" + DomainName + ".freshdesk.com/api/v2/tickets"; }
        }

        /// <summary>
        /// Successful is true only when GetResponse completes. An HTTP error status gives the
        /// status code plus a message with the request id and error body. Any other failure inside
        /// the try gives just the exception message with a null StatusCode. Failures before the try
        /// are thrown to the caller: missing configuration, an unreadable attachment or a failing
        /// request stream.
        /// </summary>
        public static FreshDeskResponse CreateTicket(string subject, string description, string email, string name = "", int productID = -1, int priority = 1, string type = "Bug", string product = "", string area = "", string attachmentFilePath = "")
        {
            // This is required to change SecurityProtocol, because Freshdesk apparently changed their minimum requirements
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // Checked before any request is built, so a misconfigured caller gets an exception
            // instead of an error response.
            if (string.IsNullOrEmpty(DomainName))
            {
                throw new Exception("Freshdesk domain name is not configured (DomainName property).");
            }

            if (string.IsNullOrEmpty(APIKey))
            {
                throw new Exception("Freshdesk APIKey is not configured (check APIKey property).");
            }

            // Any type not in this list, including null, becomes "Bug", so a misspelled label
            // still creates a ticket.
            switch (type)
            {
                case "Question (Functional)":
                case "Bug":
                case "Change Request":
                case "Task":
                case "Lead":
                case "Service Request":
                case "To be Decided": break;
                default: type = "Bug"; break;
            }

            // Only the ends are clamped: -3 becomes 1 and 9 becomes 4, while 0 to 4 pass through
            // unchanged.
            if (priority < 0) priority = 1;
            if (priority > 4) priority = 4;

            // Create only prepares the request; nothing is sent until the body is written or
            // GetResponse is called.
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(APIPath);

            // An empty path selects the JSON body; a null path throws NullReferenceException here.
            if (attachmentFilePath.Length == 0)
            {
                Ticket ticket = new Ticket();
                ticket.email = email;
                ticket.subject = subject;
                ticket.description = description;
                ticket.name = name;
                ticket.type = type;
                // product_id is always serialised here, including the default -1, whereas the
                // multipart branch sends it only when it is positive.
                ticket.product_id = productID;
                ticket.priority = priority;

                // Custom fields are attached only when product or area is non-empty; otherwise the
                // property stays null.
                if (product.Length > 0 || area.Length > 0)
                {
                    ticket.custom_fields = new CustomFields(area, product);
                }

                // The body's keys come from the JsonProperty names declared on Ticket.
                var data = JsonConvert.SerializeObject(ticket);
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";

                var dataBytes = Encoding.UTF8.GetBytes(data);
                // ContentLength must match the bytes written below, so it is taken from the UTF-8
                // byte count, not from the string length.
                httpWebRequest.ContentLength = dataBytes.Length;
                // Basic authentication with the key as user name and X as password: "key:X" is
                // Base64-encoded into the header.
                string APIKey_X = APIKey + ":X";
                APIKey_X = Convert.ToBase64String(Encoding.Default.GetBytes(APIKey_X));
                httpWebRequest.Headers["Authorization"] = "Basic " + APIKey_X;

                // Opening the request stream starts sending the request, so content type, length
                // and authorisation must be set before this call.
                var requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(dataBytes, 0, dataBytes.Length);
                requestStream.Close();
            }
            else
            {
                // The tick count in hex gives a boundary that changes with each request.
                string boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
                httpWebRequest.Headers.Clear();
                httpWebRequest.ContentType = "multipart/form-data; boundary=" + boundary;
                httpWebRequest.Method = "POST";
                httpWebRequest.KeepAlive = true;
                string APIKey_X = APIKey + ":X";
                string APIKey_X_Encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(APIKey_X));
                httpWebRequest.Headers[HttpRequestHeader.Authorization] = "Basic " + APIKey_X_Encoded;

                using (var requestStream = httpWebRequest.GetRequestStream())
                {
                    // Each part is a boundary line, then a Content-Disposition header and a blank
                    // line, then the value and a CRLF. For example, the email part is
                    // "--B\r\nContent-Disposition: form-data; name=\"email\"\r\n\r\na@b\r\n".
                    writeBoundaryBytes(requestStream, boundary, false);
                    writeContentDispositionFormDataHeader(requestStream, "email");
                    writeString(requestStream, email);
                    writeCRLF(requestStream);

                    writeBoundaryBytes(requestStream, boundary, false);
                    writeContentDispositionFormDataHeader(requestStream, "subject");
                    writeString(requestStream, subject);
                    writeCRLF(requestStream);

                    writeBoundaryBytes(requestStream, boundary, false);
                    writeContentDispositionFormDataHeader(requestStream, "description");
                    writeString(requestStream, description);
                    writeCRLF(requestStream);

                    writeBoundaryBytes(requestStream, boundary, false);
                    writeContentDispositionFormDataHeader(requestStream, "name");
                    writeString(requestStream, name);
                    writeCRLF(requestStream);

                    writeBoundaryBytes(requestStream, boundary, false);
                    writeContentDispositionFormDataHeader(requestStream, "type");
                    writeString(requestStream, type);
                    writeCRLF(requestStream);
                    // product_id is left out unless it is positive, so the default -1 is not sent
                    // in this branch.
                    if (productID > 0)
                    {
                        writeBoundaryBytes(requestStream, boundary, false);
                        writeContentDispositionFormDataHeader(requestStream, "product_id");
                        writeString(requestStream, productID.ToString());
                        writeCRLF(requestStream);
                    }
                    writeBoundaryBytes(requestStream, boundary, false);
                    writeContentDispositionFormDataHeader(requestStream, "priority");
                    writeString(requestStream, priority.ToString());
                    writeCRLF(requestStream);

                    // Both custom fields are always sent here, as empty values when product or
                    // area is empty.
                    writeBoundaryBytes(requestStream, boundary, false);
                    writeContentDispositionFormDataHeader(requestStream, "custom_fields[cf_product]");
                    writeString(requestStream, product.ToString());
                    writeCRLF(requestStream);
                    writeBoundaryBytes(requestStream, boundary, false);
                    writeContentDispositionFormDataHeader(requestStream, "custom_fields[area]");
                    writeString(requestStream, area.ToString());
                    writeCRLF(requestStream);

                    writeBoundaryBytes(requestStream, boundary, false);
                    // Only the file name goes into the part header, not the directory, and the
                    // MIME type is looked up from that name.
                    var attachmentFileInfo = Path.GetFileName(attachmentFilePath);
                    writeContentDispositionFileHeader(requestStream, "attachments[]", attachmentFileInfo, MimeTypes.GetMimeType(attachmentFileInfo));
                    // Opened read-only with FileShare.ReadWrite, so a file another process still
                    // holds open for writing can be read. A missing file throws here, before any
                    // response is read.
                    FileStream fileStream = new FileStream(attachmentFilePath,
                                                           FileMode.Open,
                                                           FileAccess.Read,
                                                           FileShare.ReadWrite);
                    // The whole file is loaded into memory and then copied into the request body
                    // after its part header.
                    byte[] fileBytes = new byte[fileStream.Length];
                    fileStream.Read(fileBytes, 0, fileBytes.Length);
                    fileStream.Close();
                    requestStream.Write(fileBytes, 0, fileBytes.Length);
                    writeCRLF(requestStream);
                    // The closing boundary ends with "--" and marks the end of the multipart body.
                    writeBoundaryBytes(requestStream, boundary, true);
                    requestStream.Close();
                }
            }
            try
            {
                Console.WriteLine("Submitting Request");
                // GetResponse throws WebException for HTTP error statuses, and that exception
                // lands in the filtered catch below.
                WebResponse webResponse = httpWebRequest.GetResponse();
                string webResposeString = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                string freshdeskResponse = string.Empty;
                // The numeric code comes first, for example "Status Code: 201 Created".
                freshdeskResponse += string.Format("Status Code: {1} {0}", ((HttpWebResponse)webResponse).StatusCode, (int)((HttpWebResponse)webResponse).StatusCode);
                freshdeskResponse += Environment.NewLine;
                // A missing Location header gives null, which Format prints as an empty value.
                freshdeskResponse += string.Format("Location: {0}", webResponse.Headers["Location"]);
                freshdeskResponse += Environment.NewLine;
                freshdeskResponse += webResposeString;

                return new FreshDeskResponse
                {
                    StatusCode = (int)((HttpWebResponse)webResponse).StatusCode,
                    Message = freshdeskResponse,
                    Successful = true
                };
            }
            catch (WebException wex) when (wex.Response != null)
            {
                // Runs only when the server answered. The message combines the X-Request-Id
                // header, the numeric and named status and the error body, and Successful keeps
                // its default of false.
                string freshDeskResponseErrorMessage = string.Empty;
                freshDeskResponseErrorMessage += @"API Error: Your request is not successful. If you are not able to debug this error properly, mail us at support@freshdesk.com with the follwing X-Request-Id" + Environment.NewLine;
                freshDeskResponseErrorMessage += string.Format("X-Request-Id: {0}", wex.Response.Headers["X-Request-Id"]) + Environment.NewLine;
                freshDeskResponseErrorMessage += string.Format("Error Status Code : {1} {0}", ((HttpWebResponse)wex.Response).StatusCode, (int)((HttpWebResponse)wex.Response).StatusCode) + Environment.NewLine;
                using (var errorResponse = wex.Response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(errorResponse))
                    {
                        freshDeskResponseErrorMessage += "Error Response: " + reader.ReadToEnd();
                    }
                }
                return new FreshDeskResponse
                {
                    StatusCode = (int)((HttpWebResponse)wex.Response).StatusCode,
                    Message = freshDeskResponseErrorMessage
                };
            }
            catch (Exception ex)
            {
                // Reached for failures with no HTTP response, such as a timeout; StatusCode is
                // left null.
                return new FreshDeskResponse
                {
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Builds the same request as the overload above, but reports success as a bool and returns
        /// the text through freshdeskResponse. For failures with no HTTP response, the text is the
        /// exception message prefixed with "ERROR ".
        /// </summary>
        public static bool CreateTicket(string subject, string description, string email, out string freshdeskResponse, string name = "", int productID = -1, int priority = 1, string type = "Bug", string product = "", string area = "", string attachmentFilePath = "")
        {
            // This is required to change SecurityProtocol, because Freshdesk apparently changed their minimum requirements
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            if (string.IsNullOrEmpty(DomainName))
            {
                throw new Exception("Freshdesk domain name is not configured (DomainName property).");
            }

            if (string.IsNullOrEmpty(APIKey))
            {
                throw new Exception("Freshdesk APIKey is not configured (check APIKey property).");
            }

            // FreshdeskFacade's labels must be listed here as well, or this overload sends them as
            // "Bug".
            switch (type)
            {
                case "Question (Functional)":
                case "Bug":
                case "Change Request":
                case "Task":
                case "Lead":
                case "Service Request":
                case "To be Decided": break;
                default: type = "Bug"; break;
            }

            if (priority < 0) priority = 1;

            if (priority > 4) priority = 4;

            var httpWebRequest = (HttpWebRequest)WebRequest.Create(APIPath);

            // The JSON and multipart branches below build the same bodies as the other overload.
            if (attachmentFilePath.Length == 0)
            {
                Ticket ticket = new Ticket();
                ticket.email = email;
                ticket.subject = subject;
                ticket.type = type;
                ticket.priority = priority;
                ticket.description = description;
                ticket.name = name;
                ticket.product_id = productID;

                if (product.Length > 0 || area.Length > 0)
                {
                    ticket.custom_fields = new CustomFields(area, product);
                }

                var data = JsonConvert.SerializeObject(ticket);
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";
                var dataBytes = Encoding.UTF8.GetBytes(data);
                httpWebRequest.ContentLength = dataBytes.Length;
                string APIKey_X = APIKey + ":X";
                APIKey_X = Convert.ToBase64String(Encoding.Default.GetBytes(APIKey_X));
                httpWebRequest.Headers["Authorization"] = "Basic " + APIKey_X;


                var requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(dataBytes, 0, dataBytes.Length);
                requestStream.Close();
            }
            else
            {
                // multi part form request
                string boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
                httpWebRequest.Headers.Clear();
                httpWebRequest.ContentType = "multipart/form-data; boundary=" + boundary;
                httpWebRequest.Method = "POST";
                httpWebRequest.KeepAlive = true;
                string APIKey_X = APIKey + ":X";
                string APIKey_X_Encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(APIKey_X));
                httpWebRequest.Headers[HttpRequestHeader.Authorization] = "Basic " + APIKey_X_Encoded;

                using (var requestStream = httpWebRequest.GetRequestStream())
                {
                    writeBoundaryBytes(requestStream, boundary, false);
                    writeContentDispositionFormDataHeader(requestStream, "email");
                    writeString(requestStream, email);
                    writeCRLF(requestStream);

                    writeBoundaryBytes(requestStream, boundary, false);
                    writeContentDispositionFormDataHeader(requestStream, "subject");
                    writeString(requestStream, subject);
                    writeCRLF(requestStream);

                    writeBoundaryBytes(requestStream, boundary, false);
                    writeContentDispositionFormDataHeader(requestStream, "description");
                    writeString(requestStream, description);
                    writeCRLF(requestStream);

                    writeBoundaryBytes(requestStream, boundary, false);
                    writeContentDispositionFormDataHeader(requestStream, "name");
                    writeString(requestStream, name);
                    writeCRLF(requestStream);

                    writeBoundaryBytes(requestStream, boundary, false);
                    writeContentDispositionFormDataHeader(requestStream, "type");
                    writeString(requestStream, type);
                    writeCRLF(requestStream);
                    if (productID > 0)
                    {
                        writeBoundaryBytes(requestStream, boundary, false);
                        writeContentDispositionFormDataHeader(requestStream, "product_id");
                        writeString(requestStream, productID.ToString());
                        writeCRLF(requestStream);
                    }

                    writeBoundaryBytes(requestStream, boundary, false);
                    writeContentDispositionFormDataHeader(requestStream, "priority");
                    writeString(requestStream, priority.ToString());
                    writeCRLF(requestStream);

                    writeBoundaryBytes(requestStream, boundary, false);
                    writeContentDispositionFormDataHeader(requestStream, "custom_fields[cf_product]");
                    writeString(requestStream, product.ToString());
                    writeCRLF(requestStream);
                    writeBoundaryBytes(requestStream, boundary, false);
                    writeContentDispositionFormDataHeader(requestStream, "custom_fields[area]");
                    writeString(requestStream, area.ToString());
                    writeCRLF(requestStream);

                    writeBoundaryBytes(requestStream, boundary, false);
                    var attachmentFileInfo = Path.GetFileName(attachmentFilePath);
                    writeContentDispositionFileHeader(requestStream, "attachments[]", attachmentFileInfo, MimeTypes.GetMimeType(attachmentFileInfo));
                    FileStream fileStream = new FileStream(attachmentFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    byte[] fileBytes = new byte[fileStream.Length];
                    fileStream.Read(fileBytes, 0, fileBytes.Length);
                    fileStream.Close();
                    requestStream.Write(fileBytes, 0, fileBytes.Length);
                    writeCRLF(requestStream);
                    writeBoundaryBytes(requestStream, boundary, true);
                    requestStream.Close();
                }
            }

            try
            {
                Console.WriteLine("Submitting Request");
                WebResponse webResponse = httpWebRequest.GetResponse();
                string webResposeString = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                string freshdeskResponse_ = string.Empty;
                freshdeskResponse_ += string.Format("Status Code: {1} {0}", ((HttpWebResponse)webResponse).StatusCode, (int)((HttpWebResponse)webResponse).StatusCode);
                freshdeskResponse_ += Environment.NewLine;
                freshdeskResponse_ += string.Format("Location: {0}", webResponse.Headers["Location"]);
                freshdeskResponse_ += Environment.NewLine;
                freshdeskResponse_ += webResposeString;
                freshdeskResponse = freshdeskResponse_;
                return true;
            }
            catch (WebException wex) when (wex.Response != null)
            {
                string freshDeskResponseErrorMessage = string.Empty;
                freshDeskResponseErrorMessage += @"API Error: Your request is not successful. If you are not able to debug this error properly, mail us at support@freshdesk.com with the follwing X-Request-Id" + Environment.NewLine;
                // Indexing a missing header yields null, which Format prints as an empty id.
                freshDeskResponseErrorMessage += string.Format("X-Request-Id: {0}", wex.Response.Headers["X-Request-Id"]) + Environment.NewLine;
                freshDeskResponseErrorMessage += string.Format("Error Status Code : {1} {0}", ((HttpWebResponse)wex.Response).StatusCode, (int)((HttpWebResponse)wex.Response).StatusCode) + Environment.NewLine;
                using (var errorResponse = wex.Response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(errorResponse))
                    {
                        freshDeskResponseErrorMessage += "Error Response: " + reader.ReadToEnd();
                    }
                }
                freshdeskResponse = freshDeskResponseErrorMessage;
                return false;
            }
            catch (Exception ex)
            {
                freshdeskResponse = "ERROR " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Writes the CRLF that ends each part's value and comes before the next boundary.
        /// </summary>
        private static void writeCRLF(System.IO.Stream o)
        {
            byte[] CRLFbytes = System.Text.Encoding.ASCII.GetBytes("\r\n");
            o.Write(CRLFbytes, 0, CRLFbytes.Length);
        }


        /// <summary>
        /// A non-final boundary ends in CRLF so the part header starts on a new line; the final one
        /// has no trailing CRLF. For example, boundary B gives "--B\r\n" or "--B--".
        /// </summary>
        private static void writeBoundaryBytes(System.IO.Stream o, string boundary, bool isFinalBoundary)
        {
            string s = (isFinalBoundary ? "--" + boundary + "--" : "--" + boundary + "\r\n");
            byte[] bs = System.Text.Encoding.ASCII.GetBytes(s);
            o.Write(bs, 0, bs.Length);
        }

        /// <summary>
        /// The header ends in a blank line (two CRLFs), after which the value bytes start; the
        /// field name is encoded as ASCII.
        /// </summary>
        private static void writeContentDispositionFormDataHeader(System.IO.Stream o, string name)
        {
            string header = "Content-Disposition: form-data; name=\"" + name + "\"\r\n\r\n";
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(header);
            o.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// A file part adds a filename and a Content-Type line before the blank line that comes
        /// before the raw file bytes.
        /// </summary>
        private static void writeContentDispositionFileHeader(System.IO.Stream o, string name, string fileName, string contentType)
        {
            string header = "Content-Disposition: form-data; name=\"" + name + "\"; filename=\"" + fileName + "\"\r\n";
            header += "Content-Type: " + contentType + "\r\n\r\n";
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(header);
            o.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// UTF-8 encoding keeps accented text in the subject, description or name intact in
        /// multipart requests.
        /// </summary>
        private static void writeString(System.IO.Stream o, string data)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(data);
            o.Write(bytes, 0, bytes.Length);
        }

    }
}
