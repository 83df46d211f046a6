namespace Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters
{
    /// <summary>A presenter of the passive-view pattern: it drives <see cref="View"/>, which hands the user's requests back to it.</summary>
    public interface IPresenter<TPresenter, TView>
    {
        /// <summary>
        /// The single view this presenter drives and gets requests from.
        /// </summary>
        TView View { get; }
    }
}
