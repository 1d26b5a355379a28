/*
 * Reads, writes and deletes values under HKEY_CLASSES_ROOT, walking a backslash-separated key path
 * one segment at a time.
 */
using System;

namespace Common
{
    /// <summary>
    /// Registry 접근 Class
    /// </summary>
    class RegistryWrapper
    {        
        /// <summary>
        /// 레지스트리 읽기
        /// </summary>
        /// <param name="path">레지스트리 경로</param>
        /// <param name="valueName">키값</param>
        /// <returns>해당 레지스트리의 내용</returns>
        public object Read(string path, string valueName)
        {
            // Keys are opened read-only; any missing segment returns null.
            Microsoft.Win32.RegistryKey targetKey
                = Microsoft.Win32.Registry.ClassesRoot;
            string[] array = path.Split('\\');
            if (array == null || array.Length == 0)
                return null;
            for (int i = 0; i < array.Length; i++)
            {
                Microsoft.Win32.RegistryKey parentKey = targetKey;
                targetKey = targetKey.OpenSubKey(array[i]);
                parentKey.Close();
                if (targetKey == null)
                    return null;
                if (i == (array.Length - 1))
                    using (targetKey)
                        return targetKey.GetValue(valueName, null, Microsoft.Win32.RegistryValueOptions.DoNotExpandEnvironmentNames);
            }
            return null;
        }

        /// <summary>
        /// 레지스트리 쓰기
        /// </summary>
        /// <param name="path">레지스트리 경로</param>
        /// <param name="valueName">키값</param>
        /// <param name="value">키 내용</param>
        public void Write(string path, string valueName, object value)
        {
            Microsoft.Win32.RegistryKey targetKey = Microsoft.Win32.Registry.ClassesRoot;

            // Parent of the current segment, used to create a segment that does not exist yet.
            Microsoft.Win32.RegistryKey whereToCreate = targetKey;
            string[] array = path.Split('\\');
            if (array == null || array.Length == 0)
                return;
            for (int i = 0; i < array.Length; i++)
            {
                targetKey = targetKey.OpenSubKey(array[i], true);
                if (targetKey == null)
                    targetKey = whereToCreate.CreateSubKey(array[i]);
                whereToCreate.Close();

                if (i == (array.Length - 1))
                {
                    // Only string, uint, enum and Guid values are written; values of other types
                    // leave the key unchanged.
                    if (value is string)
                    {
                        targetKey.SetValue(valueName, value.ToString());
                    }
                    else if (value is uint || value.GetType().IsEnum)
                    {
                        // A new value is stored as a DWord; an existing value keeps its registry
                        // kind, and kinds other than DWord, Binary and String are left untouched.
                        if (targetKey.GetValue(valueName, null) == null)
                        {
                            targetKey.SetValue(valueName, unchecked((int)Convert.ToInt64(value)),
                                Microsoft.Win32.RegistryValueKind.DWord);
                        }
                        else
                        {
                            Microsoft.Win32.RegistryValueKind kind = targetKey.GetValueKind(valueName);
                            if (kind == Microsoft.Win32.RegistryValueKind.DWord)
                            {
                                targetKey.SetValue(valueName, unchecked((int)Convert.ToInt64(value)),
                                    Microsoft.Win32.RegistryValueKind.DWord);
                            }
                            else if (kind == Microsoft.Win32.RegistryValueKind.Binary)
                            {
                                // Stores the number as four little-endian bytes, so 0x12345678
                                // becomes 78 56 34 12.
                                uint number = unchecked((uint)Convert.ToInt64(value));
                                byte[] bytes = new byte[4];
                                bytes[0] = (byte)((number & 0x000000FF));
                                bytes[1] = (byte)((number & 0x0000FF00) >>  8);
                                bytes[2] = (byte)((number & 0x00FF0000) >> 16);
                                bytes[3] = (byte)((number & 0xFF000000) >> 24);

                                targetKey.SetValue(valueName, bytes,
                                    Microsoft.Win32.RegistryValueKind.Binary);

                            }
                            else if (kind == Microsoft.Win32.RegistryValueKind.String)
                            {
                                // Stored as "x" followed by eight upper-case hex digits, so 255
                                // becomes "x000000FF".
                                targetKey.SetValue(valueName, "x" + unchecked((uint)Convert.ToInt64(value)).ToString("X8"));
                            }
       
                        }
                    }
                    else if (value is System.Guid)
                    {
                        // Format "B" writes the Guid in braces with hyphens.
                        targetKey.SetValue(valueName, ((Guid)value).ToString("B"));
                    }
                }


                whereToCreate = targetKey;
            }
            if (targetKey != null)
                targetKey.Close();
        }

        /// <summary>
        /// 레지스트리 삭제
        /// </summary>
        /// <param name="path">레지스트리 경로</param>
        /// <param name="valueName">키값</param>
        public void Delete(string path, string valueName)
        {
            Microsoft.Win32.RegistryKey targetKey = Microsoft.Win32.Registry.ClassesRoot;
            string[] array = path.Split('\\');
            if (array == null || array.Length == 0)
                return;
            for (int i = 0; i < array.Length; i++)
            {
                Microsoft.Win32.RegistryKey parentKey = targetKey;
                targetKey = targetKey.OpenSubKey(array[i], true);
                parentKey.Close();
                if (targetKey == null)
                    return;
                if (i == (array.Length - 1))
                    targetKey.DeleteValue(valueName, false);
            }
            targetKey.Close();
        }
    }
}
