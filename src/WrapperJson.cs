using System;

/// <summary>
/// Класс оболочка для массива полей, т.к JsonUtility не может парсить в массив обьекты
/// </summary>
[Serializable]
public class WrapperJson<T> : IDisposable
{
    private bool _disposed;
    public T[] Items;

    #region Dispose

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only checks the flag; nothing is released and the flag is never set.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }
    }

    #endregion
}
