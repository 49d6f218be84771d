/*
 * Base view model for the windows and controls: it adds a logger, a busy flag, a title, paging
 * state and a link to the view it drives. A view registers itself with SetView, after which
 * GetView and SetDialogResult act on that element. SetDialogResult goes through the dispatcher, so
 * background tasks may call it. SetPageCount derives the page count from the pager's page size,
 * and IsValid walks the visual tree running binding validation rules.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Castle.Core.Logging;
using DravaLio.WinPos.Model;
using GalaSoft.MvvmLight;
using Abp.Dependency;
using Newtonsoft.Json;

namespace DravaLio.WinPos.ViewModel
{
    public class RalnetoViewModel : ViewModelBase
    {
        public RalnetoViewModel()
        {
            // Logger defaults to a no-op logger, so logging calls do nothing until a real logger
            // is assigned.
            Logger = NullLogger.Instance;
        }

        /// <summary>
        /// 日志类
        /// </summary>
        [JsonIgnore]
        public ILogger Logger { get; set; }

        /// <summary>
        /// 绑定的View
        /// </summary>
        protected FrameworkElement BindingView;
        
        //正在工作
        private bool _working;
        [JsonIgnore]
        public bool Working
        {
            get => _working;
            set
            {
                _working = value;
                RaisePropertyChanged(()=>Working,_working,value, false);
            }
        }

        private string _title = "lantenor";
        /// <summary>
        /// 窗体标题
        /// </summary>
        /// <value>The title.</value>
        [JsonIgnore]
        public virtual string Title
        {
            get => _title;
            set => Set(()=>Title,ref _title, value);
        }

        private DataPagerModel _dataPagerModel = new DataPagerModel();
        /// <summary>
        /// 分页组件ViewModel
        /// </summary>
        [JsonIgnore]
        public DataPagerModel DataPagerModel
        {
            get => _dataPagerModel;
            set => Set(()=>DataPagerModel,ref _dataPagerModel, value);
        }
        
        /// <summary>
        /// 绑定View
        /// </summary>
        /// <param name="frameworkElement">View的控件</param>
        public void SetView(FrameworkElement frameworkElement)
        {
            BindingView = frameworkElement;
        }

        public T GetView<T>() where T:FrameworkElement
        {
            // Returns null when no view has been set or when the view is not a T.
            return BindingView as T;
        }
        
        /// <summary>
        /// 设置对话框窗口返回值
        /// </summary>
        /// <param name="dialogResult">对话窗口返回值</param>
        public void SetDialogResult(bool dialogResult)
        {
            // Invoked on the UI thread so it can be called from worker tasks; BindingView must be
            // a Window shown as a dialog, otherwise the cast or the DialogResult assignment
            // throws.
            App.Dispatcher.Invoke(new Action(() => ((Window)BindingView).DialogResult = dialogResult));
        }

        /// <summary>
        /// 设置页数
        /// </summary>
        /// <param name="totalCount">总记录数</param>
        public void SetPageCount(double totalCount)
        {
            // Example: 25 records with PageSize 10 gives 2.5, which is rounded up to 3 pages;
            // PageSize must be non-zero for the result to parse as an int.
            double result = totalCount/DataPagerModel.PageSize;
            DataPagerModel.PageCount = int.Parse(Math.Ceiling(result).ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        
        /// <summary>
        /// 验证是否通过
        /// </summary>
        /// <param name="parent">验证对象</param>
        /// <returns>真假值</returns>
        public bool IsValid(DependencyObject parent)
        {
            bool isValid = true;
            var enumerator = parent.GetLocalValueEnumerator();
            // Only locally set properties are enumerated, so bindings applied through styles are
            // not checked here.
            while (enumerator.MoveNext())
            {
                var current = enumerator.Current;
                if (BindingOperations.IsDataBound(parent, current.Property))
                {
                    System.Windows.Data.Binding binding = BindingOperations.GetBinding(parent, current.Property);
                    foreach (System.Windows.Controls.ValidationRule rule in binding.ValidationRules)
                    {
                        ValidationResult result = rule.Validate(parent.GetValue(current.Property), null);
                        if (!result.IsValid)
                        {
                            var exp = BindingOperations.GetBindingExpression(parent, current.Property);
                            // Marks the binding invalid so the control shows its error template;
                            // checking continues so every failing rule is marked.
                            System.Windows.Controls.Validation.MarkInvalid(exp, new ValidationError(rule, exp, result.ErrorContent, null));
                            isValid = false;
                        }
                    }
                }
            }
            // Recurses into every visual child without stopping early, so all invalid fields in
            // the tree are marked in one pass.
            for (var i = 0; i != VisualTreeHelper.GetChildrenCount(parent); ++i)
            {
                if (!IsValid(VisualTreeHelper.GetChild(parent, i)))
                {
                    isValid = false;
                }
            }
            return isValid;
        }
    }
}
