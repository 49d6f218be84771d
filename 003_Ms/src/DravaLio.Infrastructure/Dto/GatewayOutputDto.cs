/*
 * Generic reply envelope: a typed payload, a numeric response code and a message text.
 */
namespace DravaLio.Infrastructure.Dto
{
    /// <summary>
    /// 网关回复
    /// </summary>
    public class GatewayOutputDto<T>
    {
        public T data { get; set; }

        public int responseCode { get; set; }

        public string message { get; set; }
    }
}
