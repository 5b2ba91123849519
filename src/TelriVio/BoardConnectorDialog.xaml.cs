/*
 * Lets the user pick one connector query for a ValetModel from the list of queries in the current
 * database. Setting the model preselects the model's current query, and the list view raises
 * QuerySelected to change the selection. OK stays disabled until a query is selected; on OK the
 * model's source is cleared and the query assigned. RefreshQueries reloads the list and flags the
 * query the model already uses, and the list view gets it as its refresh callback.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using BoardServerInterface;
using BoardSharedStructures;
using EvvaRex.DB_Manager;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using BoardClientLibrary.Valet;
using ValetUI;

namespace TelriVio
{
    public partial class BoardConnectorDialog : UserControl, INotifyPropertyChanged, IDisposable
    {
        public RelayCommand OkCommand { get; private set; }
        public Button[] ClosingButtons
        {
            get { return new [] { OKBtn, CancelBtn }; }
        }

        public BoardConnectorQuery m_SelectedQuery;
        public BoardConnectorQuery SelectedQuery { get { return m_SelectedQuery; } set { m_SelectedQuery = value; NotifyPropertyChanged("SelectedQuery"); } }

        private ValetModel m_Model;
        /// <summary>
        /// Setting the model also copies its current query into SelectedQuery, so the setter
        /// expects a non-null model.
        /// </summary>
        private ValetModel Model { get { return m_Model; } set { m_Model = value; NotifyPropertyChanged("Model"); SelectedQuery = m_Model.BoardConnectorQuery; } }

        private ConnectorListView m_connectorList;

        public BoardConnectorDialog(ValetModel model)
        {
            Model = model;
            DataContext = this;
            // OK can run only while a query is selected.
            OkCommand = new RelayCommand(OkClicked, () => IsFormValid());
            InitializeComponent();

            // Built with RefreshQueries as its callback so the list view can ask for a reload; it
            // must exist before RefreshQueries runs, since that method fills it.
            m_connectorList = new ConnectorListView(ServerCallService.Service.GetCurrentDb(), null ,null, RefreshQueries) { Height = 360};
            m_connectorList.QuerySelected += ConnectorList_QuerySelected;
            placeholder.Content = m_connectorList;
            RefreshQueries();

            Messenger.Default.Send(new ValetRefreshConnectorListViewMessage());
        }

        public void RefreshQueries()
        {
            var allqueries = BoardServerInterface.BoardServerInterface.BoardConnector_GetQueries(ServerCallService.Service.GetCurrentDb());
            // Only when the model already has a query are the flags reset, marking as used the
            // query whose Name matches and clearing all others; otherwise the flags stay as the
            // server returned them.
            if (Model.BoardConnectorQuery != null)
            {
                allqueries.ForEach(x =>
                {
                    if (x.Name == Model.BoardConnectorQuery.Name)
                    {
                        x.IsUsed = true;
                    }
                    else
                    {
                        x.IsUsed = false;
                    }
                });
            }
            m_connectorList.Init(allqueries);
        }

        private void ConnectorList_QuerySelected(BoardConnectorQuery query)
        {
            SelectedQuery = query;
        }

        private void OkClicked()
        {
            // The source is cleared before the new query is set, so nothing from the earlier
            // source remains alongside it.
            Model.CleanValetSource();
            Model.BoardConnectorQuery = SelectedQuery;
        }

        private bool IsFormValid()
        {
            return SelectedQuery != null;
        }

        #region INotifyPropertyChanged Members
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        /// <summary>
        /// Removes the list subscription made in the constructor.
        /// </summary>
        public void Dispose()
        {
            Messenger.Default.Unregister<ValetRefreshConnectorListViewMessage>(this);
            m_connectorList.QuerySelected -= ConnectorList_QuerySelected;
        }
    }
}
