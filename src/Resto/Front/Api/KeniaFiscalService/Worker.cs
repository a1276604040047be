/*
 * Client for the fiscal REST API. The constructor adds the tin, bhfId and cmckey headers from
 * settings once, so every request carries them. Each public call posts a request object to a path
 * under the configured endpoint and deserializes the JSON reply into its response type. Send
 * serializes the body, sends it and returns the raw reply text. Failures are logged and rethrown
 * as a plain Exception holding only the message.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Resto.Front.Api.KeniaFiscalService.Dto;
using Resto.Front.Api.KeniaFiscalService.Extensions;
using Resto.Front.Api.KeniaFiscalService.Interfaces;
using Resto.Front.Api.KeniaFiscalService.Service.Project.Infrastructure;

namespace Resto.Front.Api.KeniaFiscalService
{
    internal sealed class Worker : IWorker
    {
        private readonly ILog _log;
        private readonly ISettingsService _settings;
        private readonly HttpClient _httpClient;

        public Worker(IPluginContextWrapper pluginContext, ISettingsService settings)
        {
            _log = pluginContext.Log;
            _settings = settings;
            _httpClient = new HttpClient();
            // Values are read once here; settings changed later do not reach these headers.
            _httpClient.DefaultRequestHeaders.Add("tin", settings.Tin);
            _httpClient.DefaultRequestHeaders.Add("bhfId", settings.BranchId);
            _httpClient.DefaultRequestHeaders.Add("cmckey", settings.CmcKey);
        }

        public void Dispose()
        {
            _httpClient?.Dispose();
        }

        public async Task<InitInfoRes> SelectInitInfo()
        {
            _log.StartMethod();

            var response = await Send(new InitInfoReq(), $"{_settings.Endpoint}/initializer/selectInitInfo", HttpMethod.Post);

            var obj = JsonConvert.DeserializeObject<InitInfoRes>(response);

            _log.FinishMethod();

            return obj;
        }

        public async Task<TrnsSalesSaveWrRes> SaveSaleAsync(TrnsSalesSaveWrReq request)
        {
            _log.StartMethod();

            var response = await Send(request, $"{_settings.Endpoint}/trnsSales/saveSales", HttpMethod.Post);

            var obj = JsonConvert.DeserializeObject<TrnsSalesSaveWrRes>(response);

            _log.FinishMethod();

            return obj;
        }

        private async Task<string> Send<T>(T data, string url, HttpMethod httpMethod)
        {
            _log.StartMethod("Start data is", data);
            _log.DebugInfo($"Api URL to send {url}, httpMethod is {httpMethod.Method}");

            try
            {
                var request = new HttpRequestMessage(httpMethod, url);

                // With null data the request goes out without a body.
                if (data != null)
                {
                    var httpContent= new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8);
                    // Replaces the text/plain type StringContent sets by default; the new header
                    // carries no charset parameter.
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    request.Content = httpContent;
                }

                // The body is read and returned whatever the HTTP status code, so callers
                // deserialize error replies as well.
                var response = await _httpClient.SendAsync(request);
                var content = await response.Content.ReadAsStringAsync();
                _log.FinishMethod("responseContent", content);
                return content;
            }
            catch (Exception exception)
            {
                _log.DebugError(exception);
                // Only the message is carried over; the full exception was logged just above.
                throw new Exception(exception.Message);
            }
        }
    }
}
