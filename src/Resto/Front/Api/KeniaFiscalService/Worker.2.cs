/*
 * Calls the fiscal service over HTTP and turns its JSON replies into DTOs. The constructor adds
 * the tin, bhfId and cmckey headers from the plugin settings to one HttpClient, so every request
 * carries them. Each public method posts a request object to a path under the configured Endpoint
 * through Send, then deserializes the reply text. The Worker owns the client and releases it in
 * Dispose.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Resto.Front.Api.KeniaFiscalService.Dto;
using Resto.Front.Api.KeniaFiscalService.Extensions;

namespace Resto.Front.Api.KeniaFiscalService
{
    public sealed class Worker : IDisposable
    {
        /// <summary>
        /// Объект для выполнения HTTP-запросов.
        /// </summary>
        private readonly HttpClient _httpClient;

        /// <summary>
        /// Логгер.
        /// </summary>
        private readonly ILog _log = PluginContext.Log;

        public Worker()
        {
            _httpClient = new HttpClient();
            _httpClient.DefaultRequestHeaders.Add("tin", Properties.Settings.Default.Tin);
            _httpClient.DefaultRequestHeaders.Add("bhfId", Properties.Settings.Default.BranchId);
            _httpClient.DefaultRequestHeaders.Add("cmckey", Properties.Settings.Default.CMCKEY);
        }

        public void Dispose()
        {
            _httpClient?.Dispose();
        }

        /// <summary>
        /// Запрос информации инициализации системы
        /// </summary>
        public async Task<InitInfoRes> SelectInitInfo()
        {
            _log.StartMethod();
            // The init request is sent as an InitInfoReq built with its defaults.
            var responseContent = await Send(new InitInfoReq(), Properties.Settings.Default.Endpoint + "/initializer/selectInitInfo", HttpMethod.Post);
            var responseObject = JsonConvert.DeserializeObject<InitInfoRes>(responseContent);
            _log.FinishMethod();
            return responseObject;
        }

        /// <summary>
        /// Передача информации о продаже OSDC
        /// </summary>
        public async Task<TrnsSalesSaveWrRes> SaveSaleAsync(TrnsSalesSaveWrReq request)
        {
            _log.StartMethod();
            var responseContent = await Send(request, Properties.Settings.Default.Endpoint + "/trnsSales/saveSales", HttpMethod.Post);
            // Deserialization runs outside the try in Send, so malformed JSON reaches the caller
            // as a Json.NET exception.
            var responseObject = JsonConvert.DeserializeObject<TrnsSalesSaveWrRes>(responseContent);
            _log.FinishMethod();
            return responseObject;
        }

        /// <summary>
        /// Отправка HTTP-запросов в API.
        /// </summary>
        private async Task<string> Send<T>(T data, string url, HttpMethod httpMethod)
        {
            _log.StartMethod("Start data is", data);
            string responseContent;
            _log.DebugInfo("Api URL to send " + url + ", httpMethod is " + httpMethod.Method);
            try
            {

                // When data is null, the request is sent without a body.
                var httpRequestMessage = new HttpRequestMessage(httpMethod, url);

                if (data != null)
                {
                    var stringContent = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8);
                    // This replaces the text/plain type that StringContent sets, so the header
                    // becomes application/json with no charset parameter.
                    stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    httpRequestMessage.Content = stringContent;
                }

                // The status code is not inspected. Whatever body comes back is returned and
                // parsed as the success type.
                var response = await _httpClient.SendAsync(httpRequestMessage);
                responseContent = await response.Content.ReadAsStringAsync();
                _log.FinishMethod("responseContent", responseContent);
            }
            catch (Exception ex)
            {
                _log.DebugError(ex);
                // The caught error is logged first, then rethrown as a new exception carrying only
                // its message.
                throw new Exception(ex.Message);
            }

            return responseContent;
        }
    }
}
