namespace Studio2.Scripts.Models
{
    /// <summary>
    /// A select list of any kind of selectable entry view.
    /// </summary>
    public class SelectListGenericInstancer : SelectListEntryGenericInstancer<IEntrySelectable>
    {
    }
}
