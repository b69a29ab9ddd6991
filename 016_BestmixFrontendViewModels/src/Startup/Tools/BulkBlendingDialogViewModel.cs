/*
 * Drives a dialog that sends a JSON request to a bulk-blending API function and shows the answer
 * either as text or as a PRNX or PDF document. JsonArgument is the shared input: the user types
 * it, pulls it from the clipboard with Clipboard, or loads a sample with Json1 to Json6. Each of
 * the three async commands wraps JsonArgument in a FunctionArgument, awaits ExecuteFunction,
 * writes JsonResponse and calls one of ShowXml, ShowPrnx or ShowPdf. Those three switch the
 * visibility flags. A successful PRNX or PDF call also decodes the returned text into PrnxStream
 * or PdfStream for the viewer.
 */
using System.Windows;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Extensions;
using System.IO;

namespace Bestmix.Frontend.ViewModels.Startup.Tools;

// ReSharper disable HeuristicUnreachableCode
// ReSharper disable ExplicitCallerInfoArgument
// ReSharper disable UnusedMember.Local
// ReSharper disable UnusedVariable
// ReSharper disable AsyncVoidLambda
// ReSharper disable UnusedAutoPropertyAccessor.Global
/// <summary>
/// DialogViewModel Class representing the DialogViewModelBase.
/// </summary>
public class BulkBlendingDialogViewModel : DialogViewModelBase
{
    /// <summary>
    /// Request text read by all three execute methods when they build their FunctionArgument; it is
    /// not validated here, so malformed JSON goes to the API as-is.
    /// </summary>
    private string _jsonArgument;
    /// <summary>
    /// Text shown to the user: formatted JSON, a failure reason, or, after a successful PRNX or PDF
    /// call, the base64 text that was also decoded into a stream.
    /// </summary>
    private string _jsonResponse;
    private ICommand _bulkBlendingXmlCommand;
    private ICommand _bulkBlendingPrnxCommand;
    private ICommand _bulkBlendingPdfCommand;
    /// <summary>
    /// Visibility flags for the three preview areas; all start false, and after any command
    /// finishes exactly one of them is true.
    /// </summary>
    private bool _xmlPreviewVisible;
    private bool _prnxPreviewVisible;
    /// <summary>
    /// Assigned a new MemoryStream on each successful PRNX call; a failed call leaves the previous
    /// stream in place.
    /// </summary>
    private Stream _prnxStream;
    private bool _pdfPreviewVisible;
    /// <summary>
    /// Assigned a new MemoryStream on each successful PDF call; a failed call leaves the previous
    /// stream in place.
    /// </summary>
    private Stream _pdfStream;

    /// <summary>
    /// Gets the DisplayToken.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Button_BulkBlending;

    /// <summary>
    /// Gets the Image.
    /// </summary>
    public override NorrorelImage Image
        => BestmixDomainType.Label.Image;

    /// <summary>
    /// Ordinal comparison means only an exact character change raises PropertyChanged, so loading
    /// the same sample twice does not notify the view.
    /// </summary>
    public string JsonArgument
    {
        get => _jsonArgument;
        set
        {
            if (string.Equals(_jsonArgument, value, StringComparison.Ordinal))
            {
                return;
            }
            _jsonArgument = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Same ordinal change check as JsonArgument; this is the single output text for all three
    /// commands.
    /// </summary>
    public string JsonResponse
    {
        get => _jsonResponse;
        set
        {
            if (string.Equals(_jsonResponse, value, StringComparison.Ordinal))
            {
                return;
            }
            _jsonResponse = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Set once in the constructor; the change check only matters if a caller replaces the command
    /// later.
    /// </summary>
    public ICommand BulkBlendingXmlCommand
    {
        get => _bulkBlendingXmlCommand;
        set
        {
            if (Equals(_bulkBlendingXmlCommand, value))
            {
                return;
            }
            _bulkBlendingXmlCommand = value;
            OnPropertyChanged();
        }
    }

    public ICommand BulkBlendingPrnxCommand
    {
        get => _bulkBlendingPrnxCommand;
        set
        {
            if (Equals(_bulkBlendingPrnxCommand, value))
            {
                return;
            }
            _bulkBlendingPrnxCommand = value;
            OnPropertyChanged();
        }
    }

    public ICommand BulkBlendingPdfCommand
    {
        get => _bulkBlendingPdfCommand;
        set
        {
            if (Equals(_bulkBlendingPdfCommand, value))
            {
                return;
            }
            _bulkBlendingPdfCommand = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Plain value check; repeated calls to the same Show method raise no notifications after the
    /// first.
    /// </summary>
    public bool XmlPreviewVisible
    {
        get => _xmlPreviewVisible;
        set
        {
            if (_xmlPreviewVisible == value)
            {
                return;
            }
            _xmlPreviewVisible = value;
            OnPropertyChanged();
        }
    }

    public bool PrnxPreviewVisible
    {
        get => _prnxPreviewVisible;
        set
        {
            if (_prnxPreviewVisible == value)
            {
                return;
            }
            _prnxPreviewVisible = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Stream does not override Equals, so this is a reference check and each newly created
    /// MemoryStream always notifies.
    /// </summary>
    public Stream PrnxStream
    {
        get => _prnxStream;
        set
        {
            if (Equals(_prnxStream, value))
            {
                return;
            }
            _prnxStream = value;
            OnPropertyChanged();
        }
    }

    public bool PdfPreviewVisible
    {
        get => _pdfPreviewVisible;
        set
        {
            if (_pdfPreviewVisible == value)
            {
                return;
            }
            _pdfPreviewVisible = value;
            OnPropertyChanged();
        }
    }

    public Stream PdfStream
    {
        get => _pdfStream;
        set
        {
            if (Equals(_pdfStream, value))
            {
                return;
            }
            _pdfStream = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Each button text is the translated bulk-blending caption plus a format suffix, for example
    /// the caption followed by " XML", turned back into a token; it is rebuilt on every read and
    /// raises no change notification of its own.
    /// </summary>
    public NorrorelTranslateToken BulkBlendingXmlButtonText => (BestmixToken.Button_BulkBlending.TokenTranslatedValue + " XML").AsToken();
    public NorrorelTranslateToken BulkBlendingPrnxButtonText => (BestmixToken.Button_BulkBlending.TokenTranslatedValue + " PRNX").AsToken();
    public NorrorelTranslateToken BulkBlendingPdfButtonText => (BestmixToken.Button_BulkBlending.TokenTranslatedValue + " PDF").AsToken();

    /// <summary>
    /// Commands are created before the window setting is fetched; the setting is requested under
    /// the NoSetting key with 1500 and 1000 passed through.
    /// </summary>
    public BulkBlendingDialogViewModel()
    {
        // UseModernStyle is switched off before anything else runs in the constructor.
        UseModernStyle = false;

        BulkBlendingXmlCommand = CommandBuilder.CreateAsync(ExecuteBulkBlendingXml);
        BulkBlendingPrnxCommand = CommandBuilder.CreateAsync(ExecuteBulkBlendingPrnx);
        BulkBlendingPdfCommand = CommandBuilder.CreateAsync(ExecuteBulkBlendingPdf);
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.NoSetting, 1500, 1000);
    }

    /// <summary>
    /// Adds no setup of its own; the commands and window setting already exist from the
    /// constructor.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
    }

    /// <summary>
    /// Sends the request text to the label-creation API function and shows the result in the text
    /// preview.
    /// </summary>
    private async Task ExecuteBulkBlendingXml()
    {

        var argument = new FunctionArgument
        {
            Json = JsonArgument,
        };
        // A fresh empty Label is passed on each call, so no state carries over between runs.
        var response = await ExecuteFunction(ApiFunction.PublicApiCreateBulkBlendingLabel, new Label(), argument);
        // The text preview is switched on before the success check because both the result and the
        // failure reason are shown as text.
        ShowXml();
        if (response.Success)
        {
            // After formatting, the four-character sequence backslash, r, backslash, n is replaced
            // by a real CRLF, so a returned value like "a\r\nb" shows as two lines a and b instead
            // of the escaped form.
            JsonResponse = response.Result.Json.FormatJson().Replace("\\r\\n", "\r\n");
        }
        else
        {
            JsonResponse = response.ReasonFailure.ToString();
        }
    }

    /// <summary>
    /// Calls the shared PRNX/PDF API function; Bool is left at its default, which separates this
    /// call from the PDF call that sets it to true.
    /// </summary>
    private async Task ExecuteBulkBlendingPrnx()
    {
        var argument = new FunctionArgument
        {
            Json = JsonArgument,
        };
        var response = await ExecuteFunction(ApiFunction.GenerateBulkBlendingLabelPrnxOrPdf, new LabelDefinition(), argument);
        if (response.Success)
        {
            // The PRNX preview is shown before the stream is set, and the stream is set last,
            // after JsonResponse, because it is decoded from that text.
            ShowPrnx();
            JsonResponse = response.Result.String;
            // Convert.FromBase64String throws FormatException if the returned text is not valid
            // base64; the exception leaves this method after the PRNX preview and JsonResponse
            // have already changed.
            PrnxStream = new MemoryStream(Convert.FromBase64String(JsonResponse));
        }
        else
        {
            // On failure the text preview is shown so the reason is visible; the PRNX stream keeps
            // its earlier value.
            ShowXml();
            JsonResponse = response.ReasonFailure.ToString();
        }
    }

    /// <summary>
    /// Same flow as the PRNX command against the same API function, but with Bool set to true; the
    /// decoded bytes go to PdfStream.
    /// </summary>
    private async Task ExecuteBulkBlendingPdf()
    {
        var argument = new FunctionArgument
        {
            Json = JsonArgument,
            Bool = true
        };
        var response = await ExecuteFunction(ApiFunction.GenerateBulkBlendingLabelPrnxOrPdf, new LabelDefinition(), argument);
        if (response.Success)
        {
            // Same order as the PRNX path: preview first, then the base64 text, then the decoded
            // stream.
            ShowPdf();
            JsonResponse = response.Result.String;
            PdfStream = new MemoryStream(Convert.FromBase64String(JsonResponse));
        }
        else
        {
            // On failure the text preview is shown with the reason; PdfStream keeps its earlier
            // value.
            ShowXml();
            JsonResponse = response.ReasonFailure.ToString();
        }
    }

    /// <summary>
    /// Each setter notifies on its own, so for a moment both the old preview and the text preview
    /// can be true before the others are cleared.
    /// </summary>
    private void ShowXml()
    {
        XmlPreviewVisible = true;
        PrnxPreviewVisible = false;
        PdfPreviewVisible = false;
    }
    /// <summary>
    /// Sets the three flags so that only the PRNX preview stays visible.
    /// </summary>
    private void ShowPrnx()
    {
        XmlPreviewVisible = false;
        PrnxPreviewVisible = true;
        PdfPreviewVisible = false;
    }

    /// <summary>
    /// Sets the three flags so that only the PDF preview stays visible.
    /// </summary>
    private void ShowPdf()
    {
        XmlPreviewVisible = false;
        PrnxPreviewVisible = false;
        PdfPreviewVisible = true;
    }

    /// <summary>
    /// Overwrites the request with the clipboard's text; WPF returns an empty string when the
    /// clipboard holds no text, which then replaces the current request.
    /// </summary>
    public void Clipboard()
    {
        JsonArgument = System.Windows.Clipboard.GetText();
    }

    /// <summary>
    /// The sample begins with an added CRLF, and the raw literal's trailing blank line makes it end
    /// with a newline; Materials is an empty array and HistoricalAnalysis is 0.
    /// </summary>
    public void Json1()
    {
        JsonArgument = 
            "\r\n" +
            """
            {
              "Label": {
                "Code": "123456",
            	"Site":"108",
                "Description": "Bulkblending label product",
                "LabelDefinition": "r23s2_review_jdoe",
                "DeclarationSet": "male_DS_1",
                "MainLanguage": "en",
                "ExtraLanguages": [
                  "NL","FR"
                ]
              },
              "ExternalReference": "987654321",
              "Product": {
                "Code": "labelpdf_1_jdoe",
                "Site": "108",
                "Version": 26,
                "AbsoluteWeight": 1000,
                "WeightUnit": "Kg"
              },
              "Materials": [
              ],
              "HistoricalAnalysis": 0
            }
            
            """;
    }

    /// <summary>
    /// This sample has two ingredient materials with absolute weights of 10 and 20 against a
    /// product weight of 500. The // notes after the codes are part of the string and are sent
    /// as-is.
    /// </summary>
    public void Json2()
    {
        JsonArgument =
            """
            {
            	"Label": {
            		"Code": "Bulk_Label_01",
            		"Description": "A first test label via Bulkblending",
            		"Site": "03",
            		"Customer": "copy1_jdoe",
            		"LabelDefinition": "BulkBlend_02_jdoe",
            		"DeclarationSet": "labelDeclSet",
            		"AlternativeSet": "labelAltDeclSet",
            		"MainLanguage": "en"
            	},
            	"ExternalReference": "ExternalReference_548612348",
            	"Product": {
            		"Code": "labelpdf_2_jdoe",
            		"Site": "108",
            		"Version": 4,
            		"AbsoluteWeight": 500,
            		"WeightUnit": "Kg"
            	},
            	"Materials": [
            		 {
                        "MaterialType" : "Ingredient",
            			"Code": "1809", //rice
            			"AbsoluteWeight": 10,
            			"WeightUnit": "kg"
            		},
            		 {
                        "MaterialType" : "Ingredient",
            			"Code": "1492", // mais
            			"AbsoluteWeight": 20,
            			"WeightUnit": "kg"
            		}
                    ]
            }
            """;
    }

    /// <summary>
    /// Two ingredients of 25 and 5 against a product weight of 500, with an empty AlternativeSet
    /// and MainLanguage en-us.
    /// </summary>
    public void Json3()
    {
        JsonArgument =
            """
            {
            	"Label": {
            		"Code": "LBL_BulkBlendAbs",
            		"Description": "BulkBlending Absolute",
            		"Site": "03",
            		"Customer": "1812BO",
            		"LabelDefinition": "LD_BulkBlending",
            		"DeclarationSet": "1944",
            		"AlternativeSet": "",
            		"MainLanguage": "en-us"
            	},
            	"ExternalReference": "Auerstedt > Jena",
            	"Product": {
            		"Code": "labelRecKLMN7_Abs",
            		"Site": "Basis",
            		"Version": 1,
            		"AbsoluteWeight": 500,
            		"WeightUnit": "Kg"
            	},
            	"Materials": [
            		{
            			"MaterialType" : "Ingredient",
            			"Code": "1066", // Chalk
            			"AbsoluteWeight": 25,
            			"WeightUnit": "kg"
            		},
            		{
            			"MaterialType" : "Ingredient",
            			"Code": "791", // Salt
            			"AbsoluteWeight": 5,
            			"WeightUnit": "kg"
            		}
            		]
            }
            """;
    }

    /// <summary>
    /// Same structure, materials and weights as Json3; only the label code, description, customer,
    /// external reference and product code differ.
    /// </summary>
    public void Json4()
    {
        JsonArgument =
            """
            {
            	"Label": {
            		"Code": "LBL_BulkBlendPerc",
            		"Description": "BulkBlending Percentual",
            		"Site": "03",
            		"Customer": "1809AE",
            		"LabelDefinition": "LD_BulkBlending",
            		"DeclarationSet": "1944",
            		"AlternativeSet": "",
            		"MainLanguage": "en-us"
            	},
            	"ExternalReference": "Aspern-Essling",
            	"Product": {
            		"Code": "labelRecKLMN7_Perc",
            		"Site": "Basis",
            		"Version": 1,
            		"AbsoluteWeight": 500,
            		"WeightUnit": "Kg"
            	},
            	"Materials": [
            		{
            			"MaterialType" : "Ingredient",
            			"Code": "1066", // Chalk
            			"AbsoluteWeight": 25,
            			"WeightUnit": "kg"
            		},
            		{
            			"MaterialType" : "Ingredient",
            			"Code": "791", // Salt
            			"AbsoluteWeight": 5,
            			"WeightUnit": "kg"
            		}
            		]
            }
            """;
    }

    /// <summary>
    /// Like Json1, with its leading CRLF and trailing newline, but adds Product.ArticleCode, uses a
    /// different label definition and product version, and sets MainLanguage to en-us.
    /// </summary>
    public void Json5()
    {
        JsonArgument =
            "\r\n" +
            """
            {
              "Label": {
                "Code": "123456",
            	"Site":"108",
                "Description": "Bulkblending label product",
                "LabelDefinition": "labelcode_Jdoe",
                "DeclarationSet": "male_DS_1",
                "MainLanguage": "en-us",
                "ExtraLanguages": [
                  "NL","FR"
                ]
              },
              "ExternalReference": "987654321",
              "Product": {
              "ArticleCode":"article_1_jdoe",
              "Code": "labelpdf_1_jdoe",
                "Site": "108",
                "Version": 27,
                "AbsoluteWeight": 1000,
                "WeightUnit": "Kg"
              },
              "Materials": [
              ],
              "HistoricalAnalysis": 0
            }
            
            """;
    }

    /// <summary>
    /// Json4's request with another label definition plus a Parameters array. Each entry has a
    /// ParameterCode and a Sequence and shows one value shape: NumericValue with UnitCode,
    /// DescriptionValue per language, FieldListValue, DateValue with TargetDateValue, and Value
    /// with TargetValue. Sequence 0 appears on several entries.
    /// </summary>
    public void Json6()
    {
        JsonArgument =
            """
            {
            	"Label": {
            		"Code": "LBL_BulkBlendPerc",
            		"Description": "BulkBlending Percentual",
            		"Site": "03",
            		"Customer": "1809AE",
            		"LabelDefinition": "LD_BulkBlendingParam",
            		"DeclarationSet": "1944",
            		"AlternativeSet": "",
            		"MainLanguage": "en-us"
            	},
            	"ExternalReference": "Aspern-Essling",
            	"Product": {
            		"Code": "labelRecKLMN7_Perc",
            		"Site": "Basis",
            		"Version": 1,
            		"AbsoluteWeight": 500,
            		"WeightUnit": "Kg"
            	},
            	"Materials": [
            		{
            			"MaterialType" : "Ingredient",
            			"Code": "1066", // Chalk
            			"AbsoluteWeight": 25,
            			"WeightUnit": "kg"
            		},
            		{
            			"MaterialType" : "Ingredient",
            			"Code": "791", // Salt
            			"AbsoluteWeight": 5,
            			"WeightUnit": "kg"
            		}
            		],
            	"Parameters": [
            		{
            			"ParameterCode": "STBA_Price01", // Numeric Parameter
            			"NumericValue": 666.0,
            			"UnitCode": "BEF",
            			"Sequence": 0
            		},
            		{
            			"ParameterCode": "STBA_TextM02", // MultiLingual Text Parameter
            			"DescriptionValue": [
            				{
            					"LanguageCode": "en-us",
            					"Description": "TextM02_en"
            				},
            				{
            					"LanguageCode": "NL",
            					"Description": "TextM02_nl"
            				},
            				{
            					"LanguageCode": "FR",
            					"Description": "TextM02_fr"
            				},
            			],
            			"Sequence": 23
            		},
            		{
            			"ParameterCode": "STBA_Num03W", // Numeric Field List Parameter
            			"FieldListValue": {
            				"FieldListCode": "B",
            				"NumericValue": 500.0
            			},
            			"UnitCode": "003",
            			"Sequence": 25
            		},
            		{
            			"ParameterCode": "STBA_Date01", // Date Parameter
            			"Value": "09/07/2024",
            			"DateValue":"2024-05-09T14:06:09.687",
            			"TargetDateValue":"1945-05-09T14:06:09.687",
            			"Sequence": 26
            		},
            		{
            			"ParameterCode": "STBA_Text01", // Text Parameter
            			"Value": "Text eng",
            			"Sequence": 27
            		},
            		{
            			"ParameterCode": "STBA_Text03", // Text Field List Parameter
            			"FieldListValue": {
            				"FieldListCode": "B",
            				"Value": "TextB"
            			},
            			"Sequence": 28
            		},
            		{
            			"ParameterCode": "STBA_TextM03", // Multilingual Text Field List Parameter
            			"FieldListValue": {
            				"FieldListCode": "B",
            				"Value": "TextB"
            			},
            			"Sequence": 0
            		},
            		{
            			"ParameterCode": "STBA_Bool01", // Bool Parameter
            			"Value": "True",
            			"TargetValue": "False",
            			"Sequence": 0
            		},
            		],
            		}
            """;
    }


}
