/*
 * Describes a report to print (local report path, parameters, data sources) and shows it in a
 * report viewer dialog in print layout. A caller builds a PrintReport, fills Parameters and
 * DataSources, optionally subscribes to PrintEvent, and then passes it to PrintService.Print,
 * which blocks until the dialog closes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Reporting.WinForms;
using LanvaVo.View;

namespace LanvaVo.Services
{
    public class PrintReport
    {
        public List<ReportParameter> Parameters { get; set; }
        public List<ReportDataSource> DataSources { get; set; }
        public string ReportPath { get; set; }

        public event Action PrintEvent;
        public event Action ReportLoadedEvent;
        public event Action ReportRefreshedEvent;

        public PrintReport(string reportPath)
        {
            ReportPath = reportPath;
            Parameters = new List<ReportParameter>();
            DataSources = new List<ReportDataSource>();
        }

        /// <summary>
        /// Arrays and typed sequences are passed straight through as the data source value.
        /// </summary>
        public void AddDataSource<T>(string name, T[] value)
        {
            DataSources.Add(new ReportDataSource(name, value));
        }

        public void AddDataSource<T>(string name, IEnumerable<T> value)
        {
            DataSources.Add(new ReportDataSource(name, value));
        }

        /// <summary>
        /// A single object is wrapped in a one-element array so the report sees one row, while a
        /// collection reaching this overload, e.g. a List&lt;Item&gt;, which binds here by exact
        /// type, is passed as-is. Strings are excluded from the collection test because string
        /// implements IEnumerable.
        /// </summary>
        public void AddDataSource<T>(string name, T value)
        {
            if (value is System.Collections.IEnumerable && !(value is string))
            {
                DataSources.Add(new ReportDataSource(name, (object)value));
                return;
            }
            DataSources.Add(new ReportDataSource(name, new T[] { value }));
        }

        public void OnPrint()
        {
            PrintEvent?.Invoke();
        }
    }
    public class PrintService
    {
        public PrintService()
        {

        }

        public void Print(PrintReport report)
        {
            ReportViewerDialog reportViewerDialog = new ReportViewerDialog();
            reportViewerDialog.printPreview.LocalReport.ReportPath = report.ReportPath;
            // Data sources and parameters go into the local report before RefreshReport, so the
            // first render already uses the values from the PrintReport.
            report.DataSources.ForEach(reportViewerDialog.printPreview.LocalReport.DataSources.Add);

            reportViewerDialog.printPreview.LocalReport.SetParameters(report.Parameters);
            reportViewerDialog.printPreview.RefreshReport();
            reportViewerDialog.printPreview.SetDisplayMode(DisplayMode.PrintLayout);
            // Forwards the viewer's Print event to PrintReport.PrintEvent; it is attached before
            // ShowDialog because that call blocks until the dialog closes.
            reportViewerDialog.printPreview.Print += (sender, e) => report.OnPrint();
            reportViewerDialog.ShowDialog();
        }
    }
}
