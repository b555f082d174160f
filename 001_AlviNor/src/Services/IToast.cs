/*
 * Contract for showing a short or a long on-screen text message.
 */
namespace AlviNor.Services
{
    public interface IToast
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}
