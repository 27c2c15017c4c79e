/*
 * Provides null-tolerant invokers for Action delegates with zero to four arguments. It also offers
 * no-op delegate factories, so fields and properties can hold a non-null handler. A byte-pattern
 * search over a seekable stream returns the position of the first match at or after a start
 * offset, or -1.
 */
using System;

namespace DallaTor
{
    /// <summary>
    /// 系统扩展类
    /// </summary>
    public static class ExpandMethod
    {
        /// <summary>
        /// 安全调用事件
        /// </summary>
        /// <param name="e">要调用的事件</param>
        public static void RaiseSafeEvent(this Action e)
        {
            // When no handler is attached, nothing happens.
            if (e != null)
            {
                e();
            }
        }

        /// <summary>
        /// 安全调用事件
        /// </summary>
        /// <typeparam name="T">事件参数类型</typeparam>
        /// <param name="e">事件</param>
        /// <param name="arg">事件的参数</param>
        public static void RaiseSafeEvent<T>(this Action<T> e, T arg)
        {
            // Unlike the other overloads, this one also skips the call when arg is null, so a null
            // argument never reaches the handler.
            if (e != null && arg != null)
            {
                e(arg);
            }
        }

        /// <summary>
        /// 安全调用事件
        /// </summary>
        /// <typeparam name="T">事件参数类型</typeparam>
        /// <param name="e">事件</param>
        /// <param name="arg">事件的参数</param>
        public static void RaiseSafeEvent<T1, T2>(this Action<T1, T2> e, T1 arg1, T2 arg2)
        {
            if (e != null)
            {
                e(arg1, arg2);
            }
        }

        /// <summary>
        /// 安全调用事件
        /// </summary>
        /// <typeparam name="T">事件参数类型</typeparam>
        /// <param name="e">事件</param>
        /// <param name="arg">事件的参数</param>
        public static void RaiseSafeEvent<T1, T2, T3>(this Action<T1, T2, T3> e, T1 arg1, T2 arg2, T3 arg3)
        {
            if (e != null)
            {
                e(arg1, arg2, arg3);
            }
        }

        /// <summary>
        /// 安全调用事件
        /// </summary>
        /// <typeparam name="T">事件参数类型</typeparam>
        /// <param name="e">事件</param>
        /// <param name="arg">事件的参数</param>
        public static void RaiseSafeEvent<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> e, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            if (e != null)
            {
                e(arg1, arg2, arg3, arg4);
            }
        }

        /// <summary>
        /// 无具体实现的事件处理函数
        /// </summary>
        /// <returns>事件</returns>
        public static Action NoAction()
        {
            // Each call returns a new empty lambda.
            return () => { };
        }

        /// <summary>
        /// 一个无具体实现带参事件处理函数
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static Action<T> NoAction<T>()
        {
            return (rst) => { };
        }

        /// <summary>
        /// 流指针开始位置
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="beginPosition"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static long Search(this System.IO.Stream stream, long beginPosition, byte[] key)
        {
            // A start at or past the end of the stream finds nothing.
            if (stream == null || stream.Length <= beginPosition)
                return -1;

            if (key == null || stream.Length < key.Length)
                return -1;

            // index is the candidate start position, and keyIndex counts the key bytes matched
            // from it.
            long index = -1, keyIndex = -1;
            int currentByte = Int32.MinValue;

            for (index = beginPosition; index < stream.Length; ++index)
            {
                // Stops once the remaining bytes cannot hold the key; with Length 10 and a 3-byte
                // key, the last candidate is index 7.
                if (stream.Length < key.Length + index)
                    break;

                // Each candidate rereads from its own start, so overlapping matches are found; the
                // stream's Position is left wherever the last read stopped.
                stream.Seek(index, System.IO.SeekOrigin.Begin);

                for (keyIndex = 0; keyIndex < key.Length; ++keyIndex)
                {
                    currentByte = stream.ReadByte();
                    if (currentByte != key[keyIndex])
                        break;
                }

                // A full match returns the candidate start. With an empty key the inner loop never
                // runs, so beginPosition is returned.
                if (keyIndex == key.Length)
                    return index;

                // ReadByte returns -1 at the end of the stream, so no later candidate can match.
                if (currentByte == -1)
                    break;
            }
            return -1;
        }
    }
}
