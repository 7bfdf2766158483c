namespace De.Lantavo.Ipc {
    using System;

    /// <summary>
    /// Interrupts the engine call of the request whose id it carries; not answered.
    /// </summary>
    [Serializable]
    public class LantavoIpcCommandInterruptGff : LantavoIpcCommandBase {
    }
}
