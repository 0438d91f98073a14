/*
 * Declares a result contract in which success, fail, message, error and data each have a
 * no-argument reader and a same-named one-argument setter.
 */
namespace MagicResponse {
    public interface IResponse {
        bool success();
        void success(bool suc);
        bool fail();
        void fail(bool fai);
        string message();
        void message(string mes);
        string error();
        void error(string err);
        object data();
        void data(object dat);
        /// <summary>
        /// Although dataTo takes a type argument, its result is dynamic, so member access on it is
        /// checked only at run time.
        /// </summary>
        dynamic dataTo<tipo>();
        void Assign(bool success);
        void Assign(bool success, string message);
        void Assign(bool success, string message, object data);
    }
}
