/*
 * Keeps a list of video names as a JSON string array under the "MyVideos" key of the application's
 * Properties dictionary, plus a playback cursor under "VideoNum". Each public method reads and
 * deserializes the whole list on every call and, where it edits the list, serializes it back, so
 * no list is held between calls. GetVideo walks the list round-robin through the two private
 * cursor helpers, which work as a pair: the stored number is one past the entry last returned.
 * Every method catches all exceptions, turning a failure into a no-op, null, false or 0, or a
 * console message.
 */
using Newtonsoft.Json; 

using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace VideoPlayerDemos
{
    public class LocalStorage
    {
        /// <summary>
        /// All members are static, and the private constructor stops instances being made outside
        /// the class.
        /// </summary>
        private LocalStorage() { }
        /// <summary>
        /// Appends name only when it is absent, so SaveVideo never adds a duplicate; names compare
        /// by exact, case-sensitive equality. The first call creates the key with a one-entry list.
        /// </summary>
        public static void SaveVideo(string name)
        {
            try
            {
                string key = "MyVideos";
                if (Application.Current.Properties.ContainsKey(key))
                {
                    // If the stored value is not a string, "as string" yields null and
                    // deserializing it throws, which the empty catch swallows, leaving storage
                    // unchanged.
                    List<string> lst = JsonConvert.DeserializeObject<List<string>>(Application.Current.Properties[key] as string);
                    if (!lst.Contains(name))
                    {
                        lst.Add(name);
                        string value = JsonConvert.SerializeObject(lst);
                        Application.Current.Properties[key] = value;
                    }
                }
                else
                {
                    List<string> lst = new List<string>();
                    lst.Add(name);
                    string value = JsonConvert.SerializeObject(lst);
                    Application.Current.Properties[key] = value;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the entry at the stored cursor and advances the cursor, wrapping to the start.
        /// With three names and cursor 2, it returns the third name and stores 3; on the next call
        /// 3 is not below 3, so it returns the first name and stores 1.
        /// </summary>
        public static string GetVideo()
        {
            try
            {
                string key = "MyVideos";
                if (Application.Current.Properties.ContainsKey(key))
                {
                    List<string> lst = JsonConvert.DeserializeObject<List<string>>(Application.Current.Properties[key] as string);
                    // An empty list returns null without touching the cursor.
                    if (lst.Count == 0) { return null; }
                    else
                    {
                        int index = GetVideoNumber();
                        if (index < lst.Count)
                        {
                            SaveVideoNumber(index, lst.Count);
                            return lst[index];
                        }
                        else
                        {
                            SaveVideoNumber(0, lst.Count);
                            return lst[0];
                        }
                        
                    }
                }
                else
                { return null; }

            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool IsVideoExist(string name)
        {
            try
            {
                string key = "MyVideos";
                if (Application.Current.Properties.ContainsKey(key))
                {
                    List<string> lst = JsonConvert.DeserializeObject<List<string>>(Application.Current.Properties[key] as string);
                    if (lst.Contains(name))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A missing key, an empty list or an unreadable stored value all give false.
        /// </summary>
        public static bool IsAnyVideoAvailable()
        {
            try
            {
                string key = "MyVideos";
                if (Application.Current.Properties.ContainsKey(key))
                {
                    List<string> lst = JsonConvert.DeserializeObject<List<string>>(Application.Current.Properties[key] as string);
                    if (lst.Count > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Stores the cursor for the next GetVideo call: one past index, or 1 if the key did not
        /// exist yet, whatever index is. It stores 0 only when index exceeds listSize.
        /// </summary>
        private static void SaveVideoNumber(int index, int listSize)
        {
            try
            {
                string key = "VideoNum";
                if (Application.Current.Properties.ContainsKey(key))
                {
                    if (index > listSize)
                    {
                        Application.Current.Properties[key] = 0;
                    }else
                    {
                        Application.Current.Properties[key] = ++index;
                    }
                }
                else
                { Application.Current.Properties[key] = 1; }

            }
            catch (Exception)
            {
            }
        }
        private static int GetVideoNumber()
        {
            try
            {
                string key = "VideoNum";
                if (Application.Current.Properties.ContainsKey(key))
                {
                    // The stored value is unboxed as an int. Anything else throws, and the catch
                    // yields 0, which restarts from the first entry.
                    return (int)Application.Current.Properties[key];
                }
                else
                { return 0; }

            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Removes every stored entry not in newFiles and deletes its file under localPath, if there.
        /// A file that can't be deleted is reported, and the list is saved all the same.
        /// </summary>
        public static void DeleteVideos(List<string> newFiles,string localPath)
        {
            try
            {
                string key = "MyVideos";
                if (Application.Current.Properties.ContainsKey(key))
                {
                    List<string> lst = JsonConvert.DeserializeObject<List<string>>(Application.Current.Properties[key] as string);
                    List<string> removed = new List<string>();
                    // Names to drop are collected first and removed after the loop, because
                    // removing from lst while enumerating it would make the foreach throw.
                    foreach (string name in lst)
                    {
                        if (!newFiles.Contains(name))
                        {
                            removed.Add(name);
                            // Each entry is treated as a file name relative to localPath.
                            string filePath = System.IO.Path.Combine(localPath, name);
                            if (System.IO.File.Exists(filePath))
                            {
                                try
                                {
                                    System.IO.File.Delete(filePath);
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);
                                }
                            }
                        }
                    }
                    foreach(var name in removed)
                    {
                        lst.Remove(name);
                    }
                    string value = JsonConvert.SerializeObject(lst);
                    Application.Current.Properties[key] = value;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Matches a stored list entry and never touches the file system. The list is rewritten even
        /// when nothing was removed.
        /// </summary>
        public static void DeleteVideo(string name)
        {
            try
            {
                string key = "MyVideos";
                if (Application.Current.Properties.ContainsKey(key))
                {
                    List<string> lst = JsonConvert.DeserializeObject<List<string>>(Application.Current.Properties[key] as string);
                    if (lst.Contains(name))
                    {
                        // Remove drops only the first match, which is the only one when every
                        // entry came from SaveVideo.
                        lst.Remove(name);
                    }
                    string value = JsonConvert.SerializeObject(lst);
                    Application.Current.Properties[key] = value;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
