/*
 * Shows a paged list of virtual ID history records in a dialog. The constructor and RefreshCommand
 * load one page from the database and turn each record into a CountRecordModel, filling counter
 * properties by matching flow line record names to DescriptionAttribute text, then put the rows
 * into Datas through the dispatcher. LoadedEventCommand runs once per view model: it builds the
 * header row in the view's grid and an ItemsControl whose row template is built in code with the
 * same column layout. Header and rows both take their counter columns from the _counterNames list,
 * which comes from the VirDescriptionAttribute properties of CountRecordModel.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using Application.Share.Attributes;
using Application.Share.Loggers;
using Application.Share.Prisms;
using Prirelin.Net.Entities.Projects;
using Prirelin.Net.Entities.Records;
using Cores.Extensions;
using Cores.Ioc;
using Prism.Commands;
using Project.General.Models;
using Project.General.Views;

namespace Project.ElreTix.GalvaTec.ViewModels;

using System.Windows.Input;
using System.Windows;

[MenuItem(Title ="计数功能",Header = "数量和虚拟号记录", IsProject = true, IconCode = "\ue8a7", TargetView = nameof(CountRecordView))]
public class CountRecordViewModel : DialogViewModelBase
{
    /// <summary>
    /// Fills ControlTitles with an index label, each flow line position name that is not blank, and
    /// two quantity labels, then loads the current page. With no project it returns before both
    /// steps, so ControlTitles stays empty and no records load until a refresh.
    /// </summary>
    public CountRecordViewModel()
    {
        var project = ProjectInfo.Project;
        if (project is null)
        {
            return;
        }
        var positions = project.FlowLinePositions;
        if (positions == null)
        {
            positions = new List<FlowLinePosition>();
        }
        

        ControlTitles.Add("序号");
        foreach (var position in positions)
        {
            if (string.IsNullOrWhiteSpace(position.Name))
            {
                continue;
            }

            ControlTitles.Add(position.Name);
        }
        ControlTitles.Add("分档机数量信息");
        ControlTitles.Add("统计总数量信息");

        RefreshRecords(PageIndex);
    }

    /// <summary>
    /// The ItemsControl takes this instance directly as its ItemsSource at load, so refreshes clear
    /// and refill it in place; a collection assigned later through the setter does not reach an
    /// ItemsControl that is already built.
    /// </summary>
    private ObservableCollection<CountRecordModel> datas = new ObservableCollection<CountRecordModel>();
    public ObservableCollection<CountRecordModel> Datas
    {
        get => datas;
        set
        {
            if (Equals(datas, value))
            {
                return;
            }

            datas = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(LoadedEventCommand)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Datas)));
        }
    }

    private List<string> titles = new List<string>();
    public List<string> ControlTitles
    {
        get => titles;
        set
        {
            if (Equals(titles, value))
            {
                return;
            }

            titles = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(ControlTitles)));
        }
    }

    private ProjectConfig? projectData;
    public ProjectConfig? ProjectData
    {
        get => projectData;
        set
        {
            if (Equals(projectData, value))
            {
                return;
            }

            projectData = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(ProjectData)));
        }
    }

    /// <summary>
    /// Set from the full record count on every refresh; PageNextCommand uses it as its upper bound.
    /// </summary>
    private int totalPages;
    public int TotalPages
    {
        get => totalPages;
        set
        {
            if (totalPages == value)
            {
                return;
            }
            totalPages = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(PageNextCommand)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalPages)));
        }
    }

    /// <summary>
    /// 当前页码
    /// </summary>
    private int pageIndex = 1;
    /// <summary>
    /// Starts at 1; PagePreCommand clamps it to at least 1 and PageNextCommand to TotalPages. The
    /// change notices for the command properties make bound controls read fresh command instances.
    /// </summary>
    public int PageIndex
    {
        get => pageIndex;
        set
        {
            if (pageIndex == value)
            {
                return;
            }
            pageIndex = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(RefreshCommand)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(PagePreCommand)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(PageNextCommand)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(PageIndex)));
        }
    }

    /// <summary>
    /// Rows per page and the divisor for TotalPages; changing it does not reload the list by
    /// itself.
    /// </summary>
    private int pageSize = 20;
    public int PageSize
    {
        get => pageSize;
        set
        {
            if (pageSize == value)
            {
                return;
            }
            pageSize = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(RefreshCommand)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(PagePreCommand)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(PageNextCommand)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(PageSize)));
        }
    }

    /// <summary>
    /// _isInitDone guards the one-time layout build; _colCount and _counterNames are set there and
    /// read by CreateItemTemplate, so the template can only be built after them.
    /// </summary>
    private bool _isInitDone = false;
    private int _colCount;
    private List<string> _counterNames=new List<string>();

    /// <summary>
    /// Each get returns a new command, so the guard sits in a view model field; a second Loaded
    /// call returns before adding duplicate columns and children.
    /// </summary>
    public ICommand LoadedEventCommand => new DelegateCommand<CountRecordView>(view =>
    {
        if (!_isInitDone)
        {
            _isInitDone = true;

        }
        else
        {
            return;
        }

        // Counter titles are the descriptions of VirDescriptionAttribute properties, ordered by
        // the attribute's Index; the same strings later serve as binding paths in the row
        // template.
        _counterNames = typeof(CountRecordModel).GetProperties()
              .Where(m => m.IsDefined(typeof(VirDescriptionAttribute), false))
              .Select(m => m.GetCustomAttribute<VirDescriptionAttribute>())
              .OrderBy(m=>m.Index)
              .Select(m=>m.Description)
              .ToList();

        _colCount = _counterNames.Count;


        var grid = view.TitleObj;

        // 添加列定义
        for (int i = 0; i < _colCount + 5; i++)
        {
            var colDef = new ColumnDefinition();
            // Column 0 holds the row number, columns 1 to _colCount the counters, and the rest are
            // wider. With 3 counters there are 8 columns: 0 at 30*, 1 to 3 at 50*, 4 to 7 at 200*.
            if (i == 0)
            {
                colDef.SetValue(ColumnDefinition.WidthProperty, new GridLength(30, GridUnitType.Star));
            }
            else if (i > _colCount)
            {
                colDef.SetValue(ColumnDefinition.WidthProperty, new GridLength(200, GridUnitType.Star));
            }
            else
            {
                colDef.SetValue(ColumnDefinition.WidthProperty, new GridLength(50, GridUnitType.Star));
            }

            grid.ColumnDefinitions.Add(colDef);
        }

        // Indices _colCount+2 to _colCount+4 are the last three wide columns; in the 3-counter
        // example columns 5, 6 and 7 get a minimum width of 200, while column 4 keeps only its
        // star width.
        grid.ColumnDefinitions[_colCount + 2].MinWidth = 200;
        grid.ColumnDefinitions[_colCount + 3].MinWidth = 200;
        grid.ColumnDefinitions[_colCount + 4].MinWidth = 200;

        var border = new Border
        {
            Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#D2F0FB")),
            BorderThickness = new Thickness(1),
        };
        // The border is added first and spans every column, so it sits behind the title text
        // blocks added after it.
        Grid.SetColumnSpan(border, _colCount + 5);
        grid.Children.Add(border);

        // 添加序号            
        AddTextBlock(grid, "序号", 0, 30);

        // Titles after the counters land on _colCount+1 to _colCount+3, matching the Raw, Total
        // and CreateTime cells in the row template.
        var colNum = 1;
        // 添加列标题
        foreach (var title in _counterNames)
        {
            AddTextBlock(grid, title, colNum++, 50);
        }

        AddTextBlock(grid, "分档机数量(逗号分隔)", colNum++, 200);
        AddTextBlock(grid, "统计总数量(逗号分隔)", colNum++, 200);
        AddTextBlock(grid, "变化时间", colNum++, 200);


        // Rows are shown by a plain ItemsControl placed in the view's scroll viewer and drawn with
        // the code-built template.
        var itemsControl = new ItemsControl();

        itemsControl.ItemTemplate = CreateItemTemplate();

        itemsControl.ItemsSource = Datas;
        view.ScrollViewerObj.Content = itemsControl;

    });

    private void AddTextBlock(Grid grid, string text, int column, double width)
    {
        var textBlock = new TextBlock
        {
            Text = text,

            VerticalAlignment=VerticalAlignment.Center,
            HorizontalAlignment=HorizontalAlignment.Center,
            MinWidth=width

        };
        Grid.SetColumn(textBlock, column);

        grid.Children.Add(textBlock);
    }
    /// <summary>
    /// Row template counterpart of AddTextBlock: the cell text is bound to bindingPath on the row's
    /// CountRecordModel instead of being fixed, and the cell gets a grey background.
    /// </summary>
    private void AddTextBlockFactory(FrameworkElementFactory parent,string bindingPath,int column,double width)
    {
        var colTxtFactory = new FrameworkElementFactory(typeof(TextBlock));
        colTxtFactory.SetBinding(TextBlock.TextProperty, new Binding(bindingPath));
        colTxtFactory.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
        colTxtFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        colTxtFactory.SetValue(TextBlock.MinWidthProperty, width);
        colTxtFactory.SetValue(TextBlock.BackgroundProperty, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e8e8e8")));
        colTxtFactory.SetValue(Grid.ColumnProperty, column);

        parent.AppendChild(colTxtFactory);

    }

    /// <summary>
    /// Each row gets its own Grid with the same column count and star widths as the header, so the
    /// cells line up with the titles as long as both use the same _colCount.
    /// </summary>
    private DataTemplate CreateItemTemplate()
    {
        // 创建一个带列定义的Grid
        var gridFactory = new FrameworkElementFactory(typeof(Grid));

        // 添加列定义
        for (int i = 0; i < _colCount + 5; i++)
        {
            var colDefFactory = new FrameworkElementFactory(typeof(ColumnDefinition));
            colDefFactory.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            colDefFactory.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            if (i == 0)
            {
                colDefFactory.SetValue(ColumnDefinition.WidthProperty, new GridLength(30, GridUnitType.Star));
            }
            else if (i > _colCount)
            {
                colDefFactory.SetValue(ColumnDefinition.WidthProperty, new GridLength(200, GridUnitType.Star));
            }
            else
            {
                colDefFactory.SetValue(ColumnDefinition.WidthProperty, new GridLength(50, GridUnitType.Star));
            }
            gridFactory.AppendChild(colDefFactory);
        }

        // 添加明细项背景Border
        var border = new FrameworkElementFactory(typeof(Border));
        border.SetValue(Border.BorderBrushProperty, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e8e8e8")));
        border.SetValue(Border.BorderThicknessProperty, new Thickness(0, 0, 0, 1));
        border.SetValue(Grid.ColumnSpanProperty, 30);
        gridFactory.AppendChild(border);

        // 添加逻辑序号Column
        AddTextBlockFactory(gridFactory, nameof(CountRecordModel.Index), 0, 30);

        var colNum = 1;
        // 添加数据Column
        foreach (var name in _counterNames)
        {
            // Counter descriptions are used as the binding path, so a description that is not a
            // property name of CountRecordModel leaves that cell empty.
            AddTextBlockFactory(gridFactory,name,colNum++,50);
        }

        AddTextBlockFactory(gridFactory, nameof(CountRecordModel.Raw), colNum++, 200);
        AddTextBlockFactory(gridFactory, nameof(CountRecordModel.Total), colNum++, 200);
        AddTextBlockFactory(gridFactory, nameof(CountRecordModel.CreateTime), colNum++, 200);

        var itemTemplate = new DataTemplate();
        itemTemplate.VisualTree = gridFactory;

        return itemTemplate;
    }

    /// <summary>
    /// Reloads the page in PageIndex without changing it.
    /// </summary>
    public ICommand RefreshCommand => new DelegateCommand(() =>
    {
        RefreshRecords(PageIndex);
    });

    /// <summary>
    /// Loads one page of VirtualIdHistoryRecord with their flow line records, newest Id first. Page
    /// 3 with PageSize 20 skips 40 records and takes the 41st to 60th newest.
    /// </summary>
    private void RefreshRecords(int pageIndex)
    {
        List<VirtualIdHistoryRecord>? records;
        try
        {
            records = PrismProvider.DB
                    .Queryable<VirtualIdHistoryRecord>()
                     .Includes(m => m.FlowLineRecords)
                     .OrderByDescending(m => m.Id)
                     .Skip((pageIndex - 1) * PageSize)
                     .Take(PageSize)
                     .ToList();

            // Datas is changed through the dispatcher because it is the ItemsControl's source. The
            // total is counted again here: 45 records at 20 per page gives Ceiling(2.25) = 3
            // pages.
            PrismProvider.Dispatcher.Invoke(() =>
            {
                Datas.Clear();
                int rowNum = 1;
                TotalPages= (int)Math.Ceiling(PrismProvider.DB.Queryable<VirtualIdHistoryRecord>().Count() * 1.0 / PageSize);
                // An empty page still clears the list and updates TotalPages before returning.
                if (records is null || records.Count == 0)
                {
                    return;
                }
                for (int i = 0; i < records.Count; i++)
                {
                    var model = new CountRecordModel();
                    model.Id = records[i].Id;
                    // Row numbers restart at 1 on each page, so Index is the position within the
                    // page, not within all records.
                    model.Index = rowNum++;
                    model.CreateTime = records[i].CreateTime.ToDateTimeString();
                    model.Raw = records[i].RawPositionData;
                    model.Total = records[i].FullPositionData;

                    if (records[i].FlowLineRecords != null && records[i].FlowLineRecords.Count > 0)
                    {

                        // Counter properties are found here by DescriptionAttribute. Each flow
                        // line record writes its VirtualId to the property whose description
                        // equals its Name; names without a match are skipped, and when two records
                        // share a name the later one wins.
                        var properties = model.GetType().GetProperties()
                            .Where(m => m.IsDefined(typeof(DescriptionAttribute)))
                            .ToList();


                        foreach (var recordChild in records[i].FlowLineRecords)
                        {
                            var setProp = properties
                                .FirstOrDefault(m =>
                                       m.GetCustomAttribute<DescriptionAttribute>().Description.Equals(recordChild.Name));

                            if (setProp != null)
                            {
                                setProp.SetValue(model, recordChild.VirtualId);
                            }
                        }

                    }
                    Datas.Add(model);
                }
            });

        }
        catch (Exception ex)
        {
            // A failed query is only logged with the exception message, in Chinese and English,
            // and Datas is left as it was.
            LoggerService.LoggerInfo($"【计数记录】刷新记录失败:{ex.Message}", null, "RefreshRecords",
                $"【CountRecord】Refresh records error: {ex.Message}");
        }

    }

    public ICommand PagePreCommand => new DelegateCommand(() =>
    {
        // Going back from page 1 first sets 0, then the clamp restores 1 and page 1 is loaded
        // again.
        PageIndex -= 1;
        PageIndex = PageIndex < 1 ? 1 : PageIndex;

        RefreshRecords(PageIndex);
    });

    public ICommand PageNextCommand => new DelegateCommand(() =>
    {
        // A move past TotalPages is clamped back, so on page 3 of 3 the same page reloads. When
        // TotalPages is 0 for an empty table, the second clamp gives 0 and the third sets 1.
        PageIndex += 1;
        PageIndex = PageIndex > TotalPages ? TotalPages : PageIndex;
        PageIndex = PageIndex == 0 ? 1 : PageIndex;

        RefreshRecords(PageIndex);
    });
}
