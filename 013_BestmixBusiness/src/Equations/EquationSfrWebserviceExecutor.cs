/*
 * Sends an ingredient's quantitative nutrient analysis to the MySFR web service and writes the
 * returned values back through a setter supplied by the caller. ExecuteSFRWebservice builds the
 * request from the ingredient analysis and serializes it to JSON with DataContractJsonSerializer.
 * It posts the JSON with Basic authentication, deserializes the reply and applies it only when the
 * reply names the same ingredient. Warnings in the reply are logged and collected in
 * _warningMessages, which is reset on each configured run. HTTP and serialization failures are
 * rethrown as NorrorelException, prefixed by SfrReturnCode where relevant.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Equations;
using Bestmix.Domain.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Bestmix.Business.Equations
{
    public class EquationSfrWebserviceExecutor : NorrorelScriptFunctionExecutor, IEquationSfrWebserviceExecutor
    {
        /// <summary>
        /// One static HttpClient is shared by all instances and uses the process's default
        /// credentials.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient(new HttpClientHandler()
        { UseDefaultCredentials = true });

        private readonly Ingredient _ingredient;
        /// <summary>
        /// Maps normalized nutrient codes to nutrient ids. It decides which analysis values are
        /// sent and which returned values are applied.
        /// </summary>
        private readonly Dictionary<string, int> _quantitativeNutrients;
        private readonly IAnalysisCalculator _analysisCalculator;

        /// <summary>
        /// Receives the nutrient id and the value returned by the service for each matched
        /// nutrient.
        /// </summary>
        private readonly Action<int, dynamic> _setNutrientValue;

        /// <summary>
        /// Stays null until a run with a configured connector creates it.
        /// </summary>
        private List<string> _warningMessages;

        private ApplicationSettings ApplicationSettings { get; }

        public EquationSfrWebserviceExecutor(ApplicationSettings applicationSettings
            , Ingredient ingredient
            , Dictionary<string, int> quantitativeNutrients
            , IAnalysisCalculator analysisCalculator
            , Action<int, dynamic> setNutrientValue)
        {
            this._ingredient = ingredient;
            this._quantitativeNutrients = quantitativeNutrients;
            this._analysisCalculator = analysisCalculator;
            this._setNutrientValue = setNutrientValue;
            this.ApplicationSettings = applicationSettings;
        }

        /// <summary>
        /// Returns true on every path that does not throw. When the connector is not configured,
        /// the method only writes a log line and changes nothing.
        /// </summary>
        public bool ExecuteSFRWebservice(bool removeZeroValues = false)
        {
            this.AppendToOutputLog($"ExecuteSFRWebservice({removeZeroValues})");
            if (ApplicationSettings.MySfrConnectorConfigured)
            {
                var stopwatch = Stopwatch.StartNew();
                this._warningMessages = new List<string>();
                this.AppendToOutputLog("=> Begin", false
                    );

                // Order matters: build, serialize and post, then deserialize and extract only if
                // there is content.
                string sfrIngredientRequest = SerializeSfrIngredient(this.CreateSfrIngredient(removeZeroValues));
                string sfrIngredientResponse = this.PostToSfrWebclient(sfrIngredientRequest);

                if (!string.IsNullOrEmpty(sfrIngredientResponse))
                {
                    SfrIngredient response = DeserializeSfrIngredient(sfrIngredientResponse);

                    // The code comparison is an exact string match. A reply for a different
                    // ingredient is silently ignored and no values are set.
                    if (response != null && response.IngredientCode.Equals(this._ingredient.Code))
                    {
                        this.ExtractSfrIngredient(response);
                    }
                }

                stopwatch.Stop();

                // Ticks are appended only below 2 ms, where the millisecond count is too coarse.
                // For example, 1 ms logs "= 1 ms  (ticks:…)".
                this.AppendToOutputLog($"=> End : total elapsed time = {stopwatch.ElapsedMilliseconds} ms"
                                       + (stopwatch.ElapsedMilliseconds < 2L ? $"  (ticks:{stopwatch.ElapsedTicks})" : ""),
                    false
                );
            }
            else
            {
                this.AppendToOutputLog("> MySFR-connector is not correct configured.", false);
            }

            return true;
        }

        private string PostToSfrWebclient(string sfrIngredientRequest)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            string responseContent = string.Empty;
            // Builds the Basic credential as "user:key" bytes in ASCII, then Base64-encodes it.
            string base64 = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{ApplicationSettings.MySfrConnectorApiUser}:{ApplicationSettings.MySfrConnectorApiKey}"));

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, this.ApplicationSettings.MySfrConnectorUrl);
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", base64);
            request.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true };
            // The JSON body is sent with content type text/plain.
            request.Content = new StringContent(sfrIngredientRequest, Encoding.UTF8, "text/plain");
            try
            {
                // Synchronous Send, matching the synchronous script call path.
                HttpResponseMessage response = EquationSfrWebserviceExecutor.HttpClient.Send(request);

                // A non-success status throws HttpRequestException, which the first catch below
                // handles.
                response.EnsureSuccessStatusCode();

                using (var reader = new StreamReader(response.Content.ReadAsStream()))
                {
                    responseContent = reader.ReadToEnd();
                }
            }
            catch (HttpRequestException ex)
            {
                // ThrowSfrWebException always throws, so on an HTTP failure no response content is
                // returned.
                EquationSfrWebserviceExecutor.ThrowSfrWebException(new WebException(ex.Message, ex));
            }
            catch (Exception ex)
            {
                // Any other failure is wrapped with the Internal code. The original exception's
                // inner exception is attached, not the exception itself.
                throw new NorrorelException(NorrorelExceptionCode.Internal, ex.Message, null, ex.InnerException);
            }

            stopwatch.Stop();
            this.AppendToOutputLog($"POST action : total elapsed time = {stopwatch.ElapsedMilliseconds} ms"
                                   + (stopwatch.ElapsedMilliseconds < 2L ? $"  (ticks:{stopwatch.ElapsedTicks})" : ""));

            return responseContent;
        }

        private SfrIngredient CreateSfrIngredient(bool removeZeroValues)
        {
            // Version is a single space. The ingredient code is sent so the reply can be matched
            // against it.
            SfrIngredient sfrIngredient = new SfrIngredient()
            {
                Version = " ",
                IngredientCode = this._ingredient.Code,
                NutrientValues = new List<NutrientValue>()
            };

            foreach (var analysisValue in this._ingredient.Analysis)
            {
                // Only nutrients whose normalized code is in the quantitative map are sent.
                if (this._quantitativeNutrients.ContainsKey(analysisValue.NutrientCode.NormalizeCode()))
                {
                    // A missing value counts as 0 here, and NaN or infinite values are left out of
                    // the request.
                    double value = analysisValue.ValueOnProduct ?? 0;
                    if (!double.IsNaN(value) && !double.IsInfinity(value))
                    {
                        // Zero values are left out only when removeZeroValues is true. Otherwise a
                        // 0 is sent like any other value.
                        if (!(value.Equals(0) && removeZeroValues))
                        {
                            // The value actually sent is recomputed from ValueOnProduct through
                            // the analysis calculator's display weight-base conversion. A null
                            // result becomes 0.
                            value = this._analysisCalculator.ConvertValueToDisplayValueWeightBase(analysisValue.ValueOnProduct, analysisValue.NutrientId) ?? 0;

                            sfrIngredient.NutrientValues.Add(new NutrientValue()
                            {
                                NutrientCode = analysisValue.NutrientCode,
                                Value = value,
                                Warning = string.Empty
                            });
                        }
                    }
                }
            }

            return sfrIngredient;
        }

        /// <summary>
        /// Returned nutrients whose normalized code is not in the map are skipped entirely,
        /// including any warning they carry.
        /// </summary>
        private void ExtractSfrIngredient(SfrIngredient sfrIngredientResponse)
        {
            foreach (var nutrientValue in sfrIngredientResponse.NutrientValues)
            {
                if (this._quantitativeNutrients.TryGetValue(nutrientValue.NutrientCode.NormalizeCode(), out var nutrientId))
                {
                    // If no setter was supplied, values are not applied, but warnings are still
                    // logged and collected.
                    this._setNutrientValue?.Invoke(nutrientId, nutrientValue.Value);

                    if (!string.IsNullOrEmpty(nutrientValue.Warning))
                    {
                        this.AppendToOutputLog($"> Nutrient (\"{nutrientValue.NutrientCode}\") - {nutrientValue.Warning}");
                        // Collected warnings keep the nutrient code so ThrowSfrWarnings can list
                        // them.
                        this._warningMessages.Add($"Nutrient {nutrientValue.NutrientCode} - {nutrientValue.Warning}");
                    }
                }
            }
        }

        private static string SerializeSfrIngredient(SfrIngredient sfrIngredientObject)
        {
            try
            {
                string sfrIngredientRequest;

                var dataContractJsonSerializer = new DataContractJsonSerializer(typeof(SfrIngredient));

                using (var ms = new MemoryStream())
                {
                    dataContractJsonSerializer.WriteObject(ms, sfrIngredientObject);
                    // The serialized bytes are turned back into a string with Encoding.Default.
                    sfrIngredientRequest = Encoding.Default.GetString(ms.ToArray());
                }

                return sfrIngredientRequest;
            }
            catch (Exception ex)
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal, ex.Message, null, ex.InnerException);
            }
        }

        private static SfrIngredient DeserializeSfrIngredient(string sfrIngredientResponse)
        {
            try
            {
                SfrIngredient sfrIngredient;
                var dataContractJsonSerializer = new DataContractJsonSerializer(typeof(SfrIngredient));

                // The reply string is encoded as UTF-16 bytes before being handed to the JSON
                // reader.
                using (var ms = new MemoryStream(Encoding.Unicode.GetBytes(sfrIngredientResponse)))
                {
                    // The "as" cast yields null if the result is not an SfrIngredient, and the
                    // caller checks for null.
                    sfrIngredient = dataContractJsonSerializer.ReadObject(ms) as SfrIngredient;
                }

                return sfrIngredient;
            }
            catch (Exception ex)
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal, ex.Message, null, ex.InnerException);
            }
        }

        /// <summary>
        /// Always throws. It builds a ScriptingSfrError message from the web exception's response,
        /// if any, and keeps the exception's inner exception.
        /// </summary>
        private static void ThrowSfrWebException(WebException webException)
        {
            string responseErrorText = string.Empty;
            string requestFaultString = null;
            int statusCode = 0;
            if (webException.Response != null)
            {
                responseErrorText = new StreamReader(webException.Response.GetResponseStream() ?? throw new InvalidOperationException()).ReadToEnd();
                requestFaultString = webException.Response.Headers["Status"];
                // The status code is taken from the first three characters of the Status header,
                // e.g. "400 Bad Request" gives 400. Without the header it stays 0.
                statusCode = requestFaultString != null ? int.Parse(requestFaultString[..3]) : 0;
            }
            // Falls back to the exception message when no Status header text was found.
            requestFaultString ??= webException.Message;

            // The response body is appended only for status 400 with a non-empty body, e.g. "400
            // Bad Request - <body>".
            if (statusCode == 400 && !string.IsNullOrEmpty(responseErrorText))
            {
                requestFaultString = requestFaultString + " - " + responseErrorText;
            }

            requestFaultString = EquationSfrWebserviceExecutor.SfrReturnCode.Error + requestFaultString;

            throw new NorrorelException(NorrorelExceptionCode.ScriptingSfrError, requestFaultString, null, webException.InnerException);
        }

        /// <summary>
        /// Throws only when warnings were collected. The message lists at most the first 10, each
        /// on a new line, and adds "..." when there are more. For example, 12 warnings give 10
        /// lines plus "...".
        /// </summary>
        private void ThrowSfrWarnings()
        {
            if (this._warningMessages.Any())
            {
                string message = string.Empty;

                foreach (string warningMessage in this._warningMessages.Take(10))
                {
                    message = $"{message}{Environment.NewLine}{warningMessage}";
                }

                if (this._warningMessages.Count > 10)
                {
                    message = $"{message}{Environment.NewLine}...";
                }

                throw new NorrorelException(NorrorelExceptionCode.ScriptingSfrWarnings, EquationSfrWebserviceExecutor.SfrReturnCode.Warning + message);
            }
        }

        /// <summary>
        /// Message prefixes for MySFR failures: Error is used by ThrowSfrWebException and Warning
        /// by ThrowSfrWarnings.
        /// </summary>
        public static class SfrReturnCode
        {
            public static string Error => "[MySFR-Error] ";

            public static string Warning => "[MySFR - Warning] ";
        }
    }
}
