/*
 * Contract for an acceleration service: reports its mode, starts from a config, stops, disposable.
 */
using accservice.AcceleService.Model;
using accservice.Model.Enum;
using System;

namespace accservice.AcceleService
{
    public interface IAccService : IDisposable
    {
        AccModeType GetAccType();        
        AccStartStatus Start(IAccConfig config);
        bool Stop();
    }
}
