using System;
using System.Collections.Generic;

/// <summary>
/// Rows kept by absolute index in chunks of chunkSize, at most maxChunks chunks at once: a new
/// chunk beyond that drops the one farthest from it. A missing row reads as null.
/// </summary>
public class SSChunkList<T> where T : class {
    int _maxChunks;
    int _chunkSize;
    Dictionary<int, T[]> _chunks = new Dictionary<int, T[]>();

    public SSChunkList(int maxChunks, int chunkSize) {
        _maxChunks = maxChunks;
        _chunkSize = chunkSize;
    }

    int ChunkOf(int index) {
        return (int)Math.Floor((double)index / _chunkSize);
    }

    public T this[int index] {
        get {
            T[] chunk;
            return _chunks.TryGetValue(ChunkOf(index), out chunk) ? chunk[index - ChunkOf(index) * _chunkSize] : null;
        }
        set {
            int c = ChunkOf(index);
            T[] chunk;
            if (!_chunks.TryGetValue(c, out chunk)) {
                if (_chunks.Count >= _maxChunks) {
                    int farthest = c;
                    foreach (int k in _chunks.Keys) {
                        if (Math.Abs(k - c) > Math.Abs(farthest - c)) farthest = k;
                    }
                    _chunks.Remove(farthest);
                }
                chunk = new T[_chunkSize];
                _chunks[c] = chunk;
            }
            chunk[index - c * _chunkSize] = value;
        }
    }

    /// <summary>The first index of the unbroken run of loaded rows around index.</summary>
    public int GetMinIndex(int index) {
        while (this[index - 1] != null) index--;
        return index;
    }

    /// <summary>The last index of the unbroken run of loaded rows around index.</summary>
    public int GetMaxIndex(int index) {
        while (this[index + 1] != null) index++;
        return index;
    }
}
