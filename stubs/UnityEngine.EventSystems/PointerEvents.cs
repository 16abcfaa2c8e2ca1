// Stand-in for Unity's event system (not Unity): the pointer event data and the handler
// interfaces the scripts implement. The host calls the handlers (UnityStandIn.Host.PointerEnter
// and the like) as Unity's event system does. Written from the calls in src/.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        internal PointerEventData() { }
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}
