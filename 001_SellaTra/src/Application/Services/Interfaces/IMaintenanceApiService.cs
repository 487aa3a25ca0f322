/*
 * Declares asynchronous maintenance operations for one machine, which every method identifies by a
 * machineCode string and each method lets callers cancel through an optional token. Queries return
 * read-only lists of DTOs for translations, persons, today's tasks and previews. Commands pull
 * tasks forward, activate manual tasks, change task status, subgroups and assemblies, and upload
 * attachments passed as raw bytes.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SellaTra.Data.DTOs;

namespace SellaTra.Application.Services.Interfaces;

public interface IMaintenanceApiService
{
    Task<IReadOnlyList<MaintenanceTranslationDto>> GetTranslationsAsync(
        string machineCode,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<MaintenancePersonDto>> GetPersonsAsync(
        string machineCode,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<ActiveMaintenanceTaskDto>> GetTodayTasksAsync(
        string machineCode,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike the other list queries, this one takes a frequency type in addition to the machine
    /// code.
    /// </summary>
    Task<IReadOnlyList<MaintenancePreviewTaskDto>> GetPreviewTasksAsync(
        string machineCode,
        MaintenanceFrequencyType frequencyType,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Addresses a schedule definition id rather than a task instance id, and returns a single task
    /// DTO.
    /// </summary>
    Task<ActiveMaintenanceTaskDto> PullForwardAsync(
        string machineCode,
        int scheduleDefinitionId,
        PullForwardMaintenanceTaskRequestDto request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes no request body or id besides the machine code, and returns a list of task DTOs.
    /// </summary>
    Task<IReadOnlyList<ActiveMaintenanceTaskDto>> ActivateManualTasksAsync(
        string machineCode,
        CancellationToken cancellationToken = default);

    Task<ActiveMaintenanceTaskDto> ChangeTaskStatusAsync(
        string machineCode,
        int taskInstanceId,
        ChangeMaintenanceTaskStatusRequestDto request,
        CancellationToken cancellationToken = default);

    Task<MaintenanceSubgroupChangeResultDto> ChangeSubgroupAsync(
        string machineCode,
        int partId,
        ChangeMaintenanceSubgroupRequestDto request,
        CancellationToken cancellationToken = default);

    Task<MaintenanceAssemblyChangeResultDto> ChangeAssemblyAsync(
        string machineCode,
        int assemblyId,
        ChangeMaintenanceAssemblyRequestDto request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Needs the observation id and the performing person's id, and receives the file as name,
    /// content type and byte array.
    /// </summary>
    Task<MaintenanceAttachmentDto> UploadObservationAttachmentAsync(
        string machineCode,
        int observationId,
        int performedByPersonId,
        string fileName,
        string contentType,
        byte[] content,
        CancellationToken cancellationToken = default);

    Task<MaintenanceSubgroupObservationDto> GetObservationAsync(
        string machineCode,
        int observationId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Ties the upload to both a task instance id and a status change id, unlike the observation
    /// upload.
    /// </summary>
    Task<MaintenanceAttachmentDto> UploadAttachmentAsync(
        string machineCode,
        int taskInstanceId,
        int statusChangeId,
        int performedByPersonId,
        string fileName,
        string contentType,
        byte[] content,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<MaintenanceStatusChangeDto>> GetStatusChangeHistoryAsync(
        string machineCode,
        int taskInstanceId,
        CancellationToken cancellationToken = default);
}
