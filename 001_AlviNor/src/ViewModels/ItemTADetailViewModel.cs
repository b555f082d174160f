/*
 * Holds one ItemTA for a detail page, titled by its Id (null when there is no item).
 */
using AlviNor.Models;

namespace AlviNor.ViewModels
{
    public class ItemTADetailViewModel : BaseViewModel
    {
        public ItemTA Item { get; set; }

        public ItemTADetailViewModel(ItemTA item = null)
        {
            Title = item?.Id;
            Item = item;
        }
    }
}
