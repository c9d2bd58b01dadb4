/*
 * Error contracts: IError supplies a message text, and IAppendError takes an IError and returns a
 * bool.
 */
namespace SumoOpc {
    // ----------------
    // REQUIRED
    // ----------------
    public interface IError {
        string Error();
    }

    public interface IAppendError {
        bool Append(IError err);
    }
}
