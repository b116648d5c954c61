/*
 * Calls the image-recognition REST service over HttpClient to read its home document, post an
 * image for prediction and put back an edited prediction. Each call builds a fresh HttpClient
 * around a private handler and disposes the client when done. The handler supplies network
 * credentials from OnlineSettingsManager and adds user agent, Accept-Language and JSON Accept
 * headers to each request. Non-success statuses and all exceptions become GenericError results,
 * and success bodies are deserialized with Json.NET.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models;
using LandeRel.Common.Models.ImageRecognitionApi;
using LandeRel.Resources;

namespace LandeRel.Common.Services
{
	public class ImageRecognitionApiClient: IImageRecognitionApiClient
	{
		/// <summary>
		/// The internal constructor chains to the private one, so credentials are set before the
		/// market code is stored.
		/// </summary>
		private sealed class NetworkCredentialHttpClientHandler : HttpClientHandler
		{
			private readonly string mMarketCode;

			internal NetworkCredentialHttpClientHandler(string marketCode) : this()
			{
				mMarketCode = marketCode;
			}

			NetworkCredentialHttpClientHandler()
			{
				Credentials = new NetworkCredential(OnlineSettingsManager.GetImageRecognitionUserName(),
					OnlineSettingsManager.GetImageRecognitionPw());
            }

			/// <summary>
			/// Runs for each request the client sends, so the headers are added per request rather
			/// than once on the client. The market code passed to the constructor becomes the
			/// Accept-Language value.
			/// </summary>
			protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
                                                                   System.Threading.CancellationToken 
                                                                       cancellationToken)
			{
				// Adding the user agent
                request.Headers.UserAgent.Add(new ProductInfoHeaderValue(OnlineSettingsManager.GetImageRecognitionAppName(), 
                                              AppInfoEx.GetVersionString(false)));

				// Adding the accept language
				request.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(mMarketCode));

				// Adding the MediaTypeWithQualityHeaderValue
				request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

				return base.SendAsync(request, cancellationToken);
			}
		}
		
		private Uri GetRequestUri(string relativeUri)
		{
            // Joins the configured base URL and a relative path with one slash, so a base B and
            // "api" give B/api.
            return new Uri($"{OnlineSettingsManager.GetImageRecognitionApiUrl()}/{relativeUri}");
		}

        public async Task<HomeResult> GetHome(string marketCode)
		{
			try
			{
                var api = GetRequestUri("api");
                using (var httpClient = new HttpClient(new NetworkCredentialHttpClientHandler(marketCode)))
				{
					var response = await httpClient.GetAsync(api);
					if (!response.IsSuccessStatusCode)
					{
						return HomeResult.GenericError();
					}
					// The body is deserialized into a HomeDto and wrapped; a body that fails to
					// parse throws into the catch below.
					return new HomeResult(JsonConvert.DeserializeObject<HomeDto>(await response.Content.ReadAsStringAsync()));
				}
			}
			catch (Exception)
			{
				return HomeResult.GenericError();
			}
		}

        /// <summary>
        /// The POST goes to the URL supplied by the caller, used as-is rather than built with
        /// GetRequestUri. The image bytes are sent as the raw body, and no content type is set
        /// here.
        /// </summary>
        public async Task<PredictionResult> UploadImage(string marketCode, string actuatorsPredictionsPostUrl, 
                                                        byte[] imageBytes)
		{
			try
			{
                using (var httpClient = new HttpClient(new NetworkCredentialHttpClientHandler(marketCode))) 
				{
                    var requestContent = new ByteArrayContent(imageBytes);
                    
                    var response = await httpClient.PostAsync(actuatorsPredictionsPostUrl, requestContent);
					if (!response.IsSuccessStatusCode)
					{
						return PredictionResult.GenericError();
                    }

                    var resultContent = await response.Content.ReadAsStringAsync();
                    return new PredictionResult(JsonConvert.DeserializeObject<PredictionDto>(resultContent));
                }
            }
			catch (Exception)
			{
				return PredictionResult.GenericError();
			}
		}

		/// <summary>
		/// Synchronous counterpart that blocks on .Result for both the PUT and the body read. It
		/// PUTs the prediction as UTF-8 JSON to api/Actuators/Predictions/{PredictionId}. A null
		/// predictionDto throws on the id access and ends as GenericError.
		/// </summary>
		public PredictionResult UploadPrediction(string marketCode, PredictionDto predictionDto)
        {
            try
            {
                var actuatorsPredictionsPutUri = GetRequestUri("api/Actuators/Predictions/" +
                    predictionDto.PredictionId);
                
                using (var httpClient = new HttpClient(new NetworkCredentialHttpClientHandler(marketCode))) 
				{
					var requestContent = new StringContent(
						JsonConvert.SerializeObject(predictionDto),
						System.Text.Encoding.UTF8, 
						"application/json");

                    var response = httpClient.PutAsync(actuatorsPredictionsPutUri, requestContent).Result;
					if (!response.IsSuccessStatusCode)
					{
						return PredictionResult.GenericError();
                    }

                    var resultContent = response.Content.ReadAsStringAsync().Result;
					return new PredictionResult(JsonConvert.DeserializeObject<PredictionDto>(resultContent));
                }
            }
            catch (Exception)
            {
                return PredictionResult.GenericError();
            }
        }
    }
}
