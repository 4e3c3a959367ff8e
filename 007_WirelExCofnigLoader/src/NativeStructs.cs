using System;
using System.Runtime.InteropServices;

/// <summary>
/// Выделение и освобождение памяти нативных структур: new, sized delete и free из C-рантайма.
/// Блок, выделенный <see cref="@new"/>, освобождается <see cref="delete"/> или <see cref="Free"/>.
/// </summary>
internal static unsafe class NativeHeap
{
    public static void* @new(uint size)
    {
        return (void*)Marshal.AllocHGlobal((int)size);
    }

    public static void delete(void* p, uint size)
    {
        Marshal.FreeHGlobal((IntPtr)p);
    }

    /// <summary>
    /// Как free: нулевой указатель пропускается.
    /// </summary>
    public static void Free(void* p)
    {
        Marshal.FreeHGlobal((IntPtr)p);
    }
}

/// <summary>
/// Образ конфигурации РРОП-И в памяти.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 492120)]
internal struct NetStruct
{
}

/// <summary>
/// Состояние генератора RANROT-B.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 76)]
internal struct TRanrotBGenerator
{
}

/// <summary>
/// Глобальный раздел: девять 16-битных слов.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 18)]
internal struct GlobPartStruct
{
}

/// <summary>
/// Настройки программы.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 1376)]
internal struct SettingsStruct
{
}

/// <summary>
/// Состояние расширителя.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct ExpStateStruct
{
}

/// <summary>
/// Запись маршрутизатора.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct DMRouterStruct
{
}

/// <summary>
/// Запись раздела: связи реле, маска разделов, задержки и флаги.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct PartsStruct
{
}

/// <summary>
/// Запись реле: маски событий, тип операции и задержка.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct RelayStruct
{
}
