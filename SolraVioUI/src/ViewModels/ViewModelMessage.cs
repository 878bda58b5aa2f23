namespace SolraVio.UI.ViewModels
{
    /// <summary>
    /// Members take implicit values from 0 in declaration order. Inserting one shifts the values of
    /// every member after it.
    /// </summary>
    public enum ViewModelMessage
    {
        ApplicationClosing,                     // запрос на закрытие приложения
        ActiveCollectionChanged,                // фокус на выбранном ранее плейлисте
        StartEditPlaylist,                      // режим переименования плейлиста
        PlaylistComboBoxUpdateLayout,           // обновить ComboBox с плейлистами
        ShowVideoPlayer,                        // пора показывать плеер для видео
        ShowCoverViewer,                        // показать вьювер обложек
        CheckForUpdates,                        // запустить обновлятор
        SelectionInPlaylist,                    // появилось выделение в плейлисте
        SelectionInSearchResaults,              // появилось выделение в результатах поиска

    }
}
