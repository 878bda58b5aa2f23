using SolraVio.UI.Resx;
using Common.ViewModels;
using System.Collections.Generic;

namespace SolraVio.UI.ViewModels
{
  /// <summary>
  /// Represents entry of AutoSearchWindow suggestions list.
  /// </summary>
  public class SearchResultViewModel : ViewModelBase
  {
    /// <summary>
    /// Counts above this are shown capped; for example, 350 is shown as "200+".
    /// </summary>
    const int MaxFormattedResultCount = 200;
    /// <summary>
    /// Result types enum
    /// </summary>
    public enum SearchResultType
    {
      /// <summary>
      /// Artist results
      /// </summary>
      Artist,

      /// <summary>
      /// Album results
      /// </summary>
      Album,

      /// <summary>
      /// Track results
      /// </summary>
      Track
    }


    #region Private members
    /// <summary>
    /// Result type
    /// </summary>
    private SearchResultType _resultType;

    /// <summary>
    /// Results count
    /// </summary>
    private int _count;

    /// <summary>
    /// Every SearchResultType value must have an entry here, or Title throws KeyNotFoundException.
    /// </summary>
    readonly Dictionary<SearchResultType, string> _searchResultTitles = new Dictionary<SearchResultType, string>
    {
      { SearchResultType.Artist, SolraVio_UI.textArtists },
      { SearchResultType.Album, SolraVio_UI.textAlbums },
      { SearchResultType.Track, SolraVio_UI.textTracks },
    };
    #endregion

    #region Constructors
    /// <summary>
    /// Creates view model
    /// </summary>
    /// <param name="type">Type of results</param>
    /// <param name="count">Results count</param>
    public SearchResultViewModel(SearchResultType type, int count)
    {
      _resultType = type;
      _count = count;
    }
    #endregion

    #region Public properties
    /// <summary>
    /// Results count
    /// </summary>
    public int Count
    {
      get
      {
        return _count;
      }
      set
      {
        if (_count == value)
          return;

        _count = value;
        OnPropertyChanged("Count");
        // FormattedCount is derived from Count, so both are announced.
        OnPropertyChanged("FormattedCount");
      }
    }

    /// <summary>
    /// Gets count in format suitable for UI representation
    /// </summary>
    public string FormattedCount
    {
      get
      {
        if (_count > MaxFormattedResultCount)
          return MaxFormattedResultCount + "+";

        return _count.ToString();
      }
    }

    /// <summary>
    /// Gets title for a results' list
    /// </summary>
    public string Title
    {
      get
      {
        return _searchResultTitles[_resultType];
      }
    }


    /// <summary>
    /// Gets a type of a results' list
    /// </summary>
    public SearchResultType ResultType
    {
      get
      {
        return _resultType;
      }
    }
    #endregion
  }
}
