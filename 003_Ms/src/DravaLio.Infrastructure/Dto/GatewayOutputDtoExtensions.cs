/*
 * Helpers that judge a gateway reply and build an error text for it; both accept null.
 */
namespace DravaLio.Infrastructure.Dto
{
    public static class GatewayOutputDtoExtensions
    {
        /// <summary>
        /// 网关回复成功(responseCode 200);为空(无法解析的回复)时为false
        /// </summary>
        public static bool IsOk<T>(this GatewayOutputDto<T> output)
        {
            return output != null && output.responseCode == 200;
        }

        /// <summary>
        /// 给用户看的错误信息
        /// </summary>
        public static string UserFriendlyException<T>(this GatewayOutputDto<T> output)
        {
            if (output == null)
            {
                return "服务器无回复或回复无法解析";
            }

            // Example: responseCode 500 with an empty message gives the fallback text containing
            // 500.
            return string.IsNullOrEmpty(output.message) ? $"请求失败,错误码:{output.responseCode}" : output.message;
        }
    }
}
