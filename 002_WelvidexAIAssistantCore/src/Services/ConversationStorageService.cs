/*
 * Stores each conversation as a JSON file named by its Id under the profile's
 * AIAssistant/Conversations folder, and uses DataContractJsonSerializer for every read and write.
 * A list of ConversationSummary values is cached in memory. It is filled from disk on the first
 * GetAllSummaries call, and Save, Delete and DeleteAll update it only after that, so until then
 * the files are the only record. The lock guards the cache alone, not the file operations. Search
 * and HasAny always read the folder directly.
 */
using System.Runtime.Serialization.Json;
using Welvidex.AIAssistant.Core.Models;

namespace Welvidex.AIAssistant.Core.Services;

public class ConversationStorageService
{
	private readonly string _storageFolder;
	private List<ConversationSummary>? _summaryCache;
	private bool _cacheInitialized;
	private readonly object _cacheLock = new();

	public ConversationStorageService()
	{
		_storageFolder = Path.Combine(ProfileDataProvider.GetProfilePath(), "AIAssistant", "Conversations");
		// Created up front so later Directory.GetFiles calls do not fail on a missing folder.
		Directory.CreateDirectory(_storageFolder);
	}

	public void Save(StoredConversation conversation)
	{
		var filePath = GetFilePath(conversation.Id);
		var serializer = new DataContractJsonSerializer(typeof(StoredConversation));
		// File.Create overwrites any earlier file for the same Id.
		using (var fs = File.Create(filePath))
		{
			serializer.WriteObject(fs, conversation);
		}

		lock (_cacheLock)
		{
			if (_cacheInitialized)
			{
				// Replaces the entry with the same Id or appends a new one, which keeps one
				// summary per conversation.
				int existingIndex = _summaryCache!.FindIndex(s => s.Id == conversation.Id);
				var summary = new ConversationSummary
				{
					Id = conversation.Id,
					Title = conversation.Title,
					CreatedAt = conversation.CreatedAt,
					LastMessageAt = conversation.LastMessageAt,
				};
				if (existingIndex >= 0)
					_summaryCache[existingIndex] = summary;
				else
					_summaryCache.Add(summary);
			}
		}
	}

	public StoredConversation? Load(string conversationId)
	{
		var filePath = GetFilePath(conversationId);
		if (!File.Exists(filePath))
			return null;

		var serializer = new DataContractJsonSerializer(typeof(StoredConversation));
		using (var fs = File.OpenRead(filePath))
		{
			return (StoredConversation?)serializer.ReadObject(fs);
		}
	}

	public List<ConversationSummary> GetAllSummaries()
	{
		lock (_cacheLock)
		{
			if (!_cacheInitialized)
			{
				_summaryCache = LoadAllSummariesFromDisk();
				_cacheInitialized = true;
			}

			// Returns a new list sorted newest first, so callers cannot change the cache through
			// it.
			return _summaryCache!.OrderByDescending(s => s.LastMessageAt).ToList();
		}
	}

	private List<ConversationSummary> LoadAllSummariesFromDisk()
	{
		var summaries = new List<ConversationSummary>();
		var serializer = new DataContractJsonSerializer(typeof(StoredConversation));

		foreach (var file in Directory.GetFiles(_storageFolder, "*.json"))
		{
			try
			{
				using var fs = File.OpenRead(file);
				var conv = (StoredConversation?)serializer.ReadObject(fs);
				if (conv is null)
					continue;

				summaries.Add(new ConversationSummary
				{
					Id = conv.Id,
					Title = conv.Title,
					CreatedAt = conv.CreatedAt,
					LastMessageAt = conv.LastMessageAt,
				});
			}
			catch
			{
				// Skip corrupted files
			}
		}

		return summaries;
	}

	public void Delete(string conversationId)
	{
		var filePath = GetFilePath(conversationId);
		if (File.Exists(filePath))
			File.Delete(filePath);

		lock (_cacheLock)
		{
			if (_cacheInitialized)
				_summaryCache!.RemoveAll(s => s.Id == conversationId);
		}
	}
	/// <summary>
	/// Counts any .json file, even one that would not parse.
	/// </summary>
	public bool HasAny() => Directory.Exists(_storageFolder) && Directory.GetFiles(_storageFolder, "*.json").Length > 0;

	public void DeleteAll()
	{
		if (!Directory.Exists(_storageFolder)) return;
		
		foreach (var file in Directory.GetFiles(_storageFolder, "*.json"))
		{
			try { File.Delete(file); } catch { }
		}

		lock (_cacheLock)
		{
			if (_cacheInitialized)
				_summaryCache!.Clear();
		}
	}

	/// <summary>
	/// Reads every file on each call and returns at most one hit per conversation, matching without
	/// regard to case. A title match gives the first message with index -1. Otherwise the hit is
	/// the first message whose content contains the query, with the match position. Unreadable
	/// files are skipped.
	/// </summary>
	public List<(StoredConversation Conversation, ChatMessage Message, int Index)> Search(string query)
	{
		var results = new List<(StoredConversation, ChatMessage, int)>();
		if (string.IsNullOrEmpty(query)) return results;

		var serializer = new DataContractJsonSerializer(typeof(StoredConversation));

		foreach (var file in Directory.GetFiles(_storageFolder, "*.json"))
		{
			try
			{
				StoredConversation conv;
				using (var fs = File.OpenRead(file))
				{
					conv = (StoredConversation?)serializer.ReadObject(fs)!;
				}

				if (conv == null) continue;

				int titleIndex = conv.Title.IndexOf(query, StringComparison.OrdinalIgnoreCase);

				if (titleIndex >= 0 && conv.Messages.Count > 0)
				{
					results.Add((conv, conv.Messages[0], -1));
					continue;
				}

				foreach (var msg in conv.Messages)
				{
					if (string.IsNullOrWhiteSpace(msg.Content)) continue;
					int index = msg.Content.IndexOf(query, StringComparison.OrdinalIgnoreCase);
					if (index >= 0)
					{
						results.Add((conv, msg, index));
						break;
					}
				}
			}
			catch
			{
			}
		}

		// Newest conversations first, by LastMessageAt.
		return results.OrderByDescending(r => r.Item1.LastMessageAt).ToList();
	}

	public void Rename(string conversationId, string newTitle)
	{
		// Goes through Load and Save, so a loaded cache picks up the new title; an unknown Id is
		// ignored.
		var conversation = Load(conversationId);
		if (conversation == null) return;

		conversation.Title = newTitle;
		Save(conversation);
	}

	private string GetFilePath(string conversationId)
	{
		return Path.Combine(_storageFolder, $"{conversationId}.json");
	}
}
