/*
 * Lets the user search stored conversations and pick one; picking closes the dialog with a true
 * result and leaves the chosen id in SelectedConversationId. Typing restarts a 300 ms timer, and
 * only when it fires does PerformSearch rebuild the result list from the storage service, showing
 * every conversation summary for a blank query. Each result's snippet is split into before, match
 * and after text, which SnippetBlock_Loaded turns into runs with the match highlighted. Displayed
 * strings are fetched again from Translator on each language change until the window closes.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using Welvidex.AIAssistant.Core.Models;
using Welvidex.AIAssistant.Core.Services;
using Welvidex.AIAssistant.Translations;
using Welvidex.AIAssistant.WPF.ViewModels;

namespace Welvidex.AIAssistant.WPF.Controls;

public partial class SearchChatsDialog : CustomWindow
{
    private const long TranslatorCore = (long)TranslatorId.eUpdaterCore;

    private readonly ObservableCollection<SearchResultViewModel> _results = [];
    private readonly ConversationStorageService _storageService;
    private readonly DispatcherTimer _debounceTimer;
    /// <summary>
    /// Each field starts as its translation key and is passed by ref to Translator.Cache, which may
    /// replace it with the text for the current language.
    /// </summary>
    private string _windowTitle = "search.title";
    private string _searchPlaceholder = "search.placeholder";
    private string _noResultsText = "search.noresults";

    public string WindowTitle => _windowTitle;
    public string SearchPlaceholder => _searchPlaceholder;
    public string NoResultsText => _noResultsText;
    public string? SelectedConversationId { get; private set; }

    public SearchChatsDialog(ConversationStorageService storageService)
    {
        TranslateStrings();
        InitializeComponent();
        Translator.OnLanguageChanged += OnLanguageChanged;
        // Unsubscribing on close stops language changes from reaching a dialog that is gone.
        Closed += (_, _) => Translator.OnLanguageChanged -= OnLanguageChanged;

        _storageService = storageService;
        ResultsListBox.ItemsSource = _results;

        _debounceTimer = new System.Windows.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(300)
        };
        _debounceTimer.Tick += DebounceTimer_Tick;

        Loaded += (_, _) =>
        {
            SearchTextBox.Focus();
            // An empty query lists every stored conversation as soon as the dialog appears.
            PerformSearch(string.Empty);
        };
    }

    private void TranslateStrings()
    {
        Translator.Cache("search.title", "Search chats", TranslatorCore, ref _windowTitle);
        Translator.Cache("search.placeholder", "Search...", TranslatorCore, ref _searchPlaceholder);
        Translator.Cache("search.noresults", "No results", TranslatorCore, ref _noResultsText);

        OnPropertyChanged(nameof(WindowTitle));
        OnPropertyChanged(nameof(SearchPlaceholder));
        OnPropertyChanged(nameof(NoResultsText));
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        TranslateStrings();
    }

    private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        PlaceholderText.Visibility = String.IsNullOrEmpty(SearchTextBox.Text) ? Visibility.Visible : Visibility.Collapsed;
        
        // Stop then Start restarts the 300 ms interval, so a search runs only after the user
        // pauses typing for that long.
        _debounceTimer.Stop();
        _debounceTimer.Start();
    }

    private void DebounceTimer_Tick(object? sender, EventArgs e)
    {
        // Stopping here makes each pause trigger one search rather than one every 300 ms.
        _debounceTimer.Stop();
        PerformSearch(SearchTextBox.Text);
    }

    private void PerformSearch(string query)
    {
        _results.Clear();

        // Whitespace-only input is treated like no input and shows all summaries without snippets.
        if (String.IsNullOrWhiteSpace(query))
        {
            var recent = _storageService.GetAllSummaries();
            foreach (var conv in recent)
            {
                _results.Add(new SearchResultViewModel
                {
                    ConversationId = conv.Id,
                    ConversationTitle = conv.Title
                });
            }
            NoResultsTextBlock.Visibility = _results.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            return;
        }

        var searchResults = _storageService.Search(query);
        foreach (var (conv, msg, idx) in searchResults)
        {
            var vm = new SearchResultViewModel
            {
                ConversationId = conv.Id,
                ConversationTitle = conv.Title
            };

            // A negative index marks a hit in the title; otherwise msg is taken to be non-null,
            // idx is where the match starts in its content and query.Length is the match length.
            if (idx < 0)
            {
                vm.IsTitleMatch = true;
                SearchResultViewModel.BuildTitleSnippet(vm, conv.Title, query);
            }
            else
            {
                SearchResultViewModel.BuildContentSnippet(vm, msg!.Content, idx, query.Length);
            }
            _results.Add(vm);
        }
        NoResultsTextBlock.Visibility = _results.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void SnippetBlock_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is TextBlock block && block.DataContext is SearchResultViewModel vm)
        {
            // Clearing first keeps runs from piling up if Loaded fires again for the same block.
            block.Inlines.Clear();

            // A result with no snippet text, such as one from a blank query, hides the block
            // entirely.
            if (string.IsNullOrEmpty(vm.SnippetBefore) && string.IsNullOrEmpty(vm.SnippetMatch) && string.IsNullOrEmpty(vm.SnippetAfter))
            {
                block.Visibility = Visibility.Collapsed;
                return;
            }

            block.Visibility = Visibility.Visible;
            if (!string.IsNullOrEmpty(vm.SnippetBefore))
            {
                block.Inlines.Add(new Run(vm.SnippetBefore));
            }
            if (!string.IsNullOrEmpty(vm.SnippetMatch))
            {
                // The matched text is shown bold on a yellow background.
                block.Inlines.Add(new Run(vm.SnippetMatch) { Background = new SolidColorBrush(Color.FromRgb(255, 235, 59)), FontWeight = FontWeights.Bold });
            }
            if (!string.IsNullOrEmpty(vm.SnippetAfter))
            {
                block.Inlines.Add(new Run(vm.SnippetAfter));
            }
        }
    }

    private void ResultsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        SelectCurrentItem();
    }

    private void SelectCurrentItem()
    {
        // Any item becoming selected ends the dialog with a true result, while a cleared selection
        // does nothing.
        if (ResultsListBox.SelectedItem is SearchResultViewModel vm)
        {
            SelectedConversationId = vm.ConversationId;
            DialogResult = true;
            Close();
        }
    }
}
