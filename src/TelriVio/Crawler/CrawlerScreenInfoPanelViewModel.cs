/*
 * Info panel model for a screen search result that shows its capsule path, database, screen title,
 * match reason and annotations. Annotations stays null until the view calls ViewLoaded, which
 * raises a change so the binding reads it. On the first read for a screen that has an annotation,
 * the model loads the screen from its capsule file and keeps the annotation text. A screen without
 * one gets a XAML paragraph holding a localized notice. Either value is cached in _annotations.
 */
using System;
using System.IO;
using System.Windows.Documents;
using System.Windows.Markup;
using BoardCapsuleManager;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using TelriVio.ViewModelUtils;
using BoardUtilities;
using BoardUtilities.Globalization;

namespace TelriVio.Crawler
{
    public class CrawlerScreenInfoPanelViewModel : BoardViewModelBase
    {
        private readonly CrawlerScreenResult _result;
        private string _annotations;
        private bool _viewLoaded;

        /// <summary>
        /// The view calls this once it has loaded, so a panel that is never shown never loads its
        /// capsule.
        /// </summary>
        public void ViewLoaded()
        {
            _viewLoaded = true;
            RaisePropertyChanged(() => Annotations);
        }

        public CrawlerScreenInfoPanelViewModel(CrawlerScreenResult result)
        {
            _result = result;
        }

        public string CapsulePath
        {
            get
            {
                var path = _result.CapsuleFullPath;
                // Only one leading backslash is dropped, e.g. "\x\y.cpsx" becomes "x\y.cpsx".
                return path.StartsWith("\\") ? path.Substring(1, path.Length - 1) : path;
            }
        }

        public string Database
        {
            get { return _result.DBName; }
        }

        public string ScreenName
        {
            get { return _result.ScreenTitle; }
        }

        public string MatchReason
        {
            get { return _result.ScreenInfoSource.GetDescription().Me(); }
        }

        public string Annotations
        {
            get
            {
                if (!_viewLoaded)
                {
                    return null;
                }
                if (_result.ScreenHasAnnotation)
                {
                    if (_annotations == null)
                    {
                        // If loading throws, _annotations stays null, so this read returns null
                        // and the next read tries the load again.
                        try
                        {
                            var capsule = new Capsule
                                              {
                                                  Location = BoardUtilities.LocationEnum.File,
                                                  Path = _result.CapsuleFullPath
                                              };
                            var screen = ScreenManager.Load(capsule, _result.ScreenID, false);
                            _annotations = screen.PageDesigner.ConfigurationProperties.Annotation;
                            // The screen is released once its annotation string has been read.
                            screen.Dispose();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else
                {
                    if (_annotations == null)
                    {
                        // The notice is returned as serialized XAML markup of a paragraph rather
                        // than as plain text.
                        _annotations = XamlWriter.Save(new Paragraph(new Run("Annotations not available".Me())));
                    }
                }
                return _annotations;
            }
        }
    }
}
