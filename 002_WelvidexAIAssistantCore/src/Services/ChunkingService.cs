/*
 * Splits text into overlapping TextChunk pieces, sized by a rough estimate of four characters per
 * token, and tags each with its source and a zero-based index.
 */
using Welvidex.AIAssistant.Core.Models;

namespace Welvidex.AIAssistant.Core.Services;

public class ChunkingService
{
	private readonly int _maxTokens;

	private readonly int _overlapTokens;

	public ChunkingService(int maxTokens = 4000, int overlapTokens = 200)
	{
		_maxTokens = maxTokens;
		_overlapTokens = overlapTokens;
	}

	public List<TextChunk> ChunkText(string text, FileReference source)
	{
		if (source is null) throw new ArgumentNullException(nameof(source));
		
		var chunks = new List<TextChunk>();
		
		// Blank input still yields one empty chunk, never an empty list.
		if (string.IsNullOrWhiteSpace(text))
		{
			chunks.Add(new TextChunk { Source = source, Text = string.Empty, ChunkIndex = 0 });
			return chunks;
		}

		int estimatedTokens = text.Length / 4; 
		
		if (estimatedTokens <= _maxTokens)
		{
			chunks.Add(new TextChunk { Source = source, Text = text, ChunkIndex = 0 });
			return chunks;
		}

		int maxChars = _maxTokens * 4;
		int overlapChars = _overlapTokens * 4;
		// With the defaults, each chunk is 16000 chars long and a new one starts every 15200
		// chars, so 40000 chars give chunks at 0, 15200 and 30400.
		int stride = maxChars - overlapChars;

		int chunkIndex = 0;
		for (int i = 0; i < text.Length; i += stride)
		{
			int length = Math.Min(maxChars, text.Length - i);
			string chunkText = text.Substring(i, length);
			
			chunks.Add(new TextChunk
			{
				Source = source,
				Text = chunkText,
				ChunkIndex = chunkIndex++
			});

			// For 31000 chars the chunk at 15200 reaches the end. Without this stop, an extra
			// chunk at 30400 would lie wholly inside it.
			if (i + length >= text.Length) break;
		}

		return chunks;
	}
}
