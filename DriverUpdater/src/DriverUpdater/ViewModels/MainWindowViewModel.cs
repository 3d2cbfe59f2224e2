using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Controls;

using Ralbevel.ApplicationAssembly;
using Ralbevel.Localization;
using Ralbevel.Mvvm;

using SyreFenUtils = SyreFen.Utils;

namespace DriverUpdater.ViewModels {
	/// <summary>
	/// Keeps one entry per navigable view and creates each view instance only when it is first
	/// navigated to.
	/// </summary>
	public class MainWindowViewModel : ViewModelBase {
		//Content will be lazy loaded so that we don't waste resources showing something we will hide right after anyway.
		private static object m_lock = new object();
		private ObservableCollection<ViewViewModel> viewsSource;
		private DelegateCommand navigateToViewCommand;
		private bool cacheViews = true;
		private bool instanciateViewsOnLoad = true;

		public MainWindowViewModel() {
			lock(m_lock) {
				InitializeViews();
				
				//Manage if a view is replaced in the ViewModel lifecycle (not in the models collection life cycle) because of the CacheViews property variation or new view selection
				this.Views.CurrentChanging += new CurrentChangingEventHandler(ViewsCurrentChanging);
				this.Views.CurrentChanged += new EventHandler(ViewsCurrentChanged);
				UpdateView((this.Views.CurrentItem as ViewViewModel).Name);
				TranslationManager.Instance.LanguageChanged += new EventHandler(Instance_LanguageChanged);
			}
		}

		private void Instance_LanguageChanged(object sender, EventArgs e) {
			foreach(ViewViewModel view in this.Views) {
				view.TriggerTranslation();
			}
		}

		/// <summary>
		/// Handles before current item changes, clean the current view regarding CacheView setting value
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ViewsCurrentChanging(object sender, CurrentChangingEventArgs e) {
			// Runs before the current item moves, so this is the view being left.
			var current = this.Views.CurrentItem as ViewViewModel;
			if(!CacheViews) {
				current.View = null;
			}
		}

		/// <summary>
		/// Handles current item changed, triggers the ui part to actualize current view instance
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ViewsCurrentChanged(object sender, EventArgs e) {
			// Runs after the move, so this is the newly selected entry.
			UpdateView((this.Views.CurrentItem as ViewViewModel).Name);
		}
		#region Command methods and properties
		#region NavigateToViewCommand
		private bool CanExecuteNavigatToViewCommand(object parameter) {
			return parameter != null && (Type.GetType(Assembly.GetExecutingAssembly().GetName().Name + ".Views." + parameter) != null);
		}

		private void OnNavigateToViewCommand(object parameter) {
			string viewName = parameter as string;
			Type viewType = Type.GetType(Assembly.GetExecutingAssembly().GetName().Name + ".Views." + viewName);



			// Entry names must equal view type names, or First throws.
			var model = this.viewsSource.First((v) => v.Name.Equals(viewType.Name));
			// A cached view is reused; a new instance is made only after it was dropped.
			if(model.View == null) {
				model.View = Activator.CreateInstance(viewType);
			}
		} 
		#endregion
			#endregion
		#region private methods

		/// <summary>
		/// Initializes the collection of possible views
		/// </summary>
		private void InitializeViews() {
			Type[] viewTypes = SyreFenUtils.WPFHelpers.GetTypesInNamespace(Assembly.GetExecutingAssembly(), Assembly.GetExecutingAssembly().GetName().Name + ".Views");
			this.viewsSource = new ObservableCollection<ViewViewModel>();
			this.viewsSource.Add(new ViewViewModel() { Name = "MainView" });
			this.viewsSource.Add(new ViewViewModel() { Name = "BackupView" });
			this.viewsSource.Add(new ViewViewModel() { Name = "RestoreView" });
			this.viewsSource.Add(new ViewViewModel() { Name = "SettingsView" });
			// The purchase page is listed only while the copy is not registered.
			if(SyreFenAssembly.Instance.GetRegSys4().AppState != Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.FULL) {
				this.viewsSource.Add(new ViewViewModel() { Name = "BuyView" });
			}
			
			this.Views = System.Windows.Data.CollectionViewSource.GetDefaultView(this.viewsSource);
			//Change this depending on the start view you want
			var sStartView = "MainView";
			// The start view must be one of the names added above, or First throws.
			this.Views.MoveCurrentTo(this.viewsSource.First((v) => v.Name.Equals(sStartView)));

			TranslationManager.Instance.LanguageChanged += new EventHandler(Instance_LanguageChanged);
		}

		/// <summary>
		/// Operates the view switch by setting the current item (selected tab item for example)
		/// </summary>
		/// <param name="viewName">Name of the view to display</param>
		private void UpdateView(string viewName) {
			if(this.NavigateToViewCommand.CanExecute(viewName)) {
				this.NavigateToViewCommand.Execute(viewName);
				// The start view is stored only when navigation could run.
				Properties.Settings.Default.StartView = viewName;
			}
		}

		#endregion
		#region Public interface

		/// <summary>
		/// Selects the view to display
		/// </summary>
		/// <param name="viewName"></param>
		public void ShowView(string viewName) {
			// Throws InvalidOperationException when viewName is not in the list, e.g. "BuyView" on
			// a registered copy.
			this.Views.MoveCurrentTo(this.viewsSource.First((v) => v.Name.Equals(viewName)));
		}
		#endregion

		#region Public properties
		#region Vendor
		/// <summary>
		/// Vendor name
		/// </summary>
		public string Vendor { get; private set; }
		#endregion

		#region CacheViews
		/// <summary>
		/// Whether to remove already loaded views from the running context (saves memory but slows up switching views) or cache them (keeps them in memory 	and makes view switching fast)
		/// </summary>
		public bool CacheViews {
			get {
				return this.cacheViews;
			}
			set {
				if(value != this.cacheViews) {
					this.cacheViews = value;

					// Turning caching off drops every view except the visible one; turning it on
					// keeps what is loaded.
					if(!this.cacheViews) {
						foreach(var model in this.viewsSource) {
							if(model != this.Views.CurrentItem) {
								model.View = null;
							}
						}
					}

					OnPropertyChanged("CacheViews");
				}
			}
		}
		#endregion

		#region Views
		/// <summary>
		/// Not very elegant to have a setter (view model should not have nothing to do with the view)
		/// but it makes it easier to work without Dependency property to handle setting View AND cleaning UI after it is not current anymore
		/// 
		/// In the ViewModel we set or get the view ViewModelCollection to show the View UserControl
		/// </summary>
		public ICollectionView Views { get; private set; }
		#endregion
		#endregion
		#region Public commands
		#region NavigateToViewCommand
		/// <summary>
		/// Command for navigating to a view
		/// </summary>
		public ICommand NavigateToViewCommand {
			get {
				if(this.navigateToViewCommand == null) {
					this.navigateToViewCommand = new DelegateCommand(this.OnNavigateToViewCommand, this.CanExecuteNavigatToViewCommand);
				}
				return this.navigateToViewCommand;
			}
		} 
		#endregion
		#endregion


	}
}
