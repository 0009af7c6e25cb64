/*
 * Keeps two observable tag collections for data binding. Replacing either collection through its
 * property raises a change notification named after that property, so bound views switch to the
 * new collection; adds and removes inside a collection are reported by the collection itself.
 */
using System;

namespace OR2127.Dal
{
    public class TagViewModel : ViewModelUtil
    {
        /// <summary>
        /// A public field, so assigning it directly skips the change notification that the TagData
        /// setter raises.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Tag> tagData = new System.Collections.ObjectModel.ObservableCollection<Tag>();
        public System.Collections.ObjectModel.ObservableCollection<Tag> TagData
        {
            get { return tagData; }
            set
            {
                tagData = value;
                RaisePropertyChanged("TagData");
                Console.WriteLine("value");


            }
        }




        /// <summary>
        /// Same as tagData: assigning this field directly bypasses the TagDatam notification.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Tag> tagDatam = new System.Collections.ObjectModel.
            ObservableCollection<Tag>();

        public System.Collections.ObjectModel.ObservableCollection<Tag> TagDatam
        {
            get { return tagDatam; }
            set
            {
                tagDatam = value;
                RaisePropertyChanged("TagDatam");
                Console.WriteLine("value");


            }
        }




    }



}
