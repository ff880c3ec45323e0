/*
 * Wraps a stored header record as an Orchard content part, exposing its video URL and header type
 * along with values kept only on the part instance: the aspect-ratio lock, image query string,
 * file name and settings. HeaderType is held in the record as an int and cast in both directions,
 * and HeaderTypeId exposes the same value as a plain int. HeaderOptions, ShowVideo and ShowImage
 * all derive from HeaderType: a dropdown of every layout, and CSS display values for the video and
 * image inputs.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Orchard.ContentManagement;
using Orchard.ContentManagement.Records;
using System.Web.Mvc;
using Riders.Header.Settings;
using System;

namespace Riders.Header.Models {
    public class HeaderPart : ContentPart<HeaderRecord> {
        [Display(Name = "Hero video")]
        public string VideoUrl {
            get { return Record.VideoUrl; }
            set { Record.VideoUrl = value; }
        }

        public HeaderType HeaderType {
            // The int is cast without a range check, so a stored number outside the enum gives an
            // unnamed HeaderType that neither ShowVideo nor ShowImage treats as visible.
            get { return (HeaderType)Record.Type; }
            set { Record.Type = (int)value; }
        }

        public int HeaderTypeId {
            get { return (int)HeaderType; }
            set { HeaderType = (HeaderType)value; }
        }

        /// <summary>
        /// A plain field with no Record backing, so this code does not save it with the part.
        /// </summary>
        private bool _keepAspectRatio;
        [Display(Name = "Lock aspect ratio")]
        public bool KeepAspectRatio {
            get { return _keepAspectRatio; }
            set { _keepAspectRatio = value; }
        }

        private string _imageQueryString;
        public string ImageQueryString {
            get { return _imageQueryString; }
            set { _imageQueryString = value; }
        }

        private string _fileName;

        public string FileName {
            get { return _fileName; }
            set { _fileName = value; }
        }
        

        public IEnumerable<SelectListItem> HeaderOptions {
            get {
                // Lists every HeaderType member, and none is marked selected.
                return HeaderType.BuildList();
            }
        }

        public string ShowVideo {
            get {
                // Both video layouts give "block" here and the hero image layout gives "block" in
                // ShowImage, so for each non-None type exactly one of the two is "block". None
                // hides both.
                if (HeaderType == HeaderType.Body_width_video || HeaderType == HeaderType.Full_width_hero_video)
                    return "block";
                else
                    return "none";
            }
        }

        public string ShowImage {
            get {
                if (HeaderType == HeaderType.Full_width_hero_image)
                    return "block";
                else
                    return "none";
            }
        }

        private HeaderSettings _headerSettings;
        public HeaderSettings HeaderSettings {
            get { return _headerSettings; }
            set { _headerSettings = value; }
        }
    }
}
