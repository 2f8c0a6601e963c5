/*
 * Defines the shapes for reading document libraries and files from JSON and for handing back the
 * results of file operations. LibraryResponse and LibraryFolderResponse each wrap a Value list of
 * Library or DriveItem entries. Result joins a status flag and message with whichever token, ids,
 * date range, file bytes, lists or SharePoint parameters an operation fills in.
 */
using Briletro.Data;
using Briletro.Data.Models;
using Briletro.Repo.HelperModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;

namespace Briletro.Repo.ViewModels.FileCabinetModels
{
    public class LibraryResponse
    {
        public List<Library> Value { get; set; }
    }
    public class LibraryFolderResponse
    {
        public List<DriveItem> Value { get; set; }
    }
    public class Library
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string WebUrl { get; set; }
    }
    public class DriveItem
    {
        public string Name { get; set; }
        public string WebUrl { get; set; }
        public DateTime CreatedDateTime { get; set; }
        [Newtonsoft.Json.JsonProperty("@microsoft.graph.downloadUrl")]
        public string DownloadUrl { get; set; }
    }
    public class Result
    {
        public bool Status { get; set; }

        public string Message { get; set; }

        public string AccessToken { get; set; }

        public string Id { get; set; }
        public string? LibraryId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public byte[]? FileData { get; set; }
        public List<Library> librarylist { get; set; }
        public List<DriveItem> DriveItemList { get; set; }
        public SharepointParameter SharepointInfo { get; set; }
    }
}
