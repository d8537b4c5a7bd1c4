using Belbeno.Oik.Tm.Dto;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Web.Interfaces
{
    /// <summary>
    /// Интерфейс службы брокера сообщений
    /// </summary>
    public interface IMqService
    {
        /// <summary>
        /// Публикует DTO-объект без подтверждения
        /// </summary>
        Task Publish(MqttKnownTopic topic, object dto);

        /// <summary>
        /// Обменивается одной пачкой команды и одной пачкой ответа до тех пор, пока не придёт нужный ответ
        /// </summary>
        Task PublishEfficiently(MqttKnownTopic topic, object dto);

        /// <summary>
        /// Выполняет RPC-запрос
        /// </summary>
        Task<T> InvokeRpc<T>(MqttKnownTopic topic, MqttRpcRequestDto requestDto) 
            where T : MqttRpcResponseDto;
    }
}
