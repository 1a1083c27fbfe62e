/// <summary>
/// Non-generic subclass of IUnifiedContainer&lt;ICameraListener&gt;, marked Serializable, so an
/// ICameraListener can be assigned in the inspector.
/// </summary>
[System.Serializable]
public class ICameraListenerContainer : IUnifiedContainer<ICameraListener> { }
