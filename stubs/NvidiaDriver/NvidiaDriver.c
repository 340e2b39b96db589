/* Stand-in for the GPU vendor's native driver libraries (nvml.dll and nvapi64.dll) that the 018 NVML/NVAPI
   wrappers P/Invoke; built twice, as libnvml.so and libnvapi64.so. There is no GPU here: the cards are read from
   the text file named by NVIDIA_STANDIN_GPUS, one card a line in NVAPI enumeration order, "key=value" fields
   separated by ';' (lines starting with '#' are comments; a line starting with "system;" holds the driver-wide
   values driver, branch, multiGpus). Card keys: nvmlIndex (the card's place in NVML enumeration), busId, deviceId
   and vendorId (hex), subSystemId (hex), name, shortName, uuid, busType, gpuType, pcieGen, pcieRate, pcieLanes,
   pixelFill, textureFill (MPixel/s, MTexel/s), clock.<type>.<domain> (kHz; type 0 current, 1 base, 2 boost; domain
   0 graphics, 4 memory), dedicatedKB, availableKB, systemKB, sharedKB, ramType, ramBusWidth, cores, shaders, vbios,
   eccSupported, eccEnabled, eccSingle, eccDouble, util.<domain> (0 gpu, 1 fb, 2 video), cudaMajor, cudaMinor,
   temperature, threshold.<type>, utilGpu, utilMemory, memTotal, memFree, memUsed (bytes), encoder, decoder,
   throttle. A key the card does not have answers "not supported". */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_GPUS 64
#define MAX_FIELDS 96
#define OK 0
#define NOT_SUPPORTED 3   /* NVML_ERROR_NOT_SUPPORTED */
#define API_ERROR -1      /* NVAPI_ERROR */

typedef struct { char key[48]; char value[128]; } field;
typedef struct { int count; field fields[MAX_FIELDS]; } record;

static record gpus[MAX_GPUS];
static record sys_record;
static int gpu_count = -1;

static void parse_line(char *line, record *r)
{
    char *save = NULL;
    for (char *tok = strtok_r(line, ";\r\n", &save); tok; tok = strtok_r(NULL, ";\r\n", &save)) {
        char *eq = strchr(tok, '=');
        if (!eq || r->count >= MAX_FIELDS) continue;
        *eq = '\0';
        snprintf(r->fields[r->count].key, sizeof r->fields[r->count].key, "%s", tok);
        snprintf(r->fields[r->count].value, sizeof r->fields[r->count].value, "%s", eq + 1);
        r->count++;
    }
}

static int load(void)
{
    if (gpu_count >= 0) return gpu_count;
    gpu_count = 0;
    memset(&sys_record, 0, sizeof sys_record);
    const char *path = getenv("NVIDIA_STANDIN_GPUS");
    FILE *f = path && *path ? fopen(path, "r") : NULL;
    if (!f) return -1;
    char line[4096];
    while (fgets(line, sizeof line, f)) {
        if (line[0] == '#' || line[0] == '\n' || line[0] == '\r') continue;
        if (strncmp(line, "system;", 7) == 0) { parse_line(line + 7, &sys_record); continue; }
        if (gpu_count >= MAX_GPUS) break;
        memset(&gpus[gpu_count], 0, sizeof(record));
        parse_line(line, &gpus[gpu_count++]);
    }
    fclose(f);
    return gpu_count;
}

static const char *get(const record *r, const char *key)
{
    for (int i = 0; r && i < r->count; i++)
        if (strcmp(r->fields[i].key, key) == 0) return r->fields[i].value;
    return NULL;
}

static int get_uint(const record *r, const char *key, unsigned int *out, int base)
{
    const char *v = get(r, key);
    if (!v || !out) return 0;
    *out = (unsigned int)strtoul(v, NULL, base);
    return 1;
}

static int get_ull(const record *r, const char *key, unsigned long long *out)
{
    const char *v = get(r, key);
    if (!v || !out) return 0;
    *out = strtoull(v, NULL, 0);
    return 1;
}

static int get_str(const record *r, const char *key, char *out, unsigned int len)
{
    const char *v = get(r, key);
    if (!v || !out || len == 0) return 0;
    snprintf(out, len, "%s", v);
    return 1;
}

/* NVAPI handles are 1 + the card's line index; NVML handles are 0x1001 + it. */
static record *api_gpu(void *h) { long i = (long)h - 1; return load() > 0 && i >= 0 && i < gpu_count ? &gpus[i] : NULL; }
static record *ml_gpu(void *h) { long i = (long)h - 0x1001; return load() > 0 && i >= 0 && i < gpu_count ? &gpus[i] : NULL; }

/* ---- NVML ---- */

int nvmlInit_v2(void) { return load() >= 0 ? OK : 1 /* NVML_ERROR_UNINITIALIZED */; }

int nvmlDeviceGetCount_v2(unsigned int *count) { if (load() < 0) return 1; *count = (unsigned int)gpu_count; return OK; }

int nvmlDeviceGetHandleByIndex_v2(unsigned int index, void **device)
{
    if (load() < 0) return 1;
    for (int i = 0; i < gpu_count; i++) {
        unsigned int at = (unsigned int)i;
        get_uint(&gpus[i], "nvmlIndex", &at, 10);
        if (at == index) { *device = (void *)(long)(0x1001 + i); return OK; }
    }
    return 2; /* NVML_ERROR_INVALID_ARGUMENT */
}

typedef struct {
    char busIdLegacy[16];
    unsigned int domain, bus, device, pciDeviceId, pciSubSystemId;
    char busId[32];
} nvmlPciInfo_t;

int nvmlDeviceGetPciInfo_v3(void *device, nvmlPciInfo_t *pci)
{
    record *r = ml_gpu(device);
    if (!r || !get_uint(r, "busId", &pci->bus, 10)) return NOT_SUPPORTED;
    unsigned int dev = 0, ven = 0x10DE, sub = 0;
    get_uint(r, "deviceId", &dev, 16);
    get_uint(r, "vendorId", &ven, 16);
    get_uint(r, "subSystemId", &sub, 16);
    pci->domain = 0;
    pci->device = 0;
    pci->pciDeviceId = (dev << 16) | ven;
    pci->pciSubSystemId = sub;
    snprintf(pci->busId, sizeof pci->busId, "00000000:%02X:00.0", pci->bus);
    snprintf(pci->busIdLegacy, sizeof pci->busIdLegacy, "0000:%02X:00.0", pci->bus);
    return OK;
}

int nvmlDeviceGetUUID(void *device, char *uuid, unsigned int length) { return get_str(ml_gpu(device), "uuid", uuid, length) ? OK : NOT_SUPPORTED; }

int nvmlDeviceGetCudaComputeCapability(void *device, int *major, int *minor)
{
    record *r = ml_gpu(device);
    return get_uint(r, "cudaMajor", (unsigned int *)major, 10) && get_uint(r, "cudaMinor", (unsigned int *)minor, 10) ? OK : NOT_SUPPORTED;
}

int nvmlDeviceGetTemperatureThreshold(void *device, int type, unsigned int *temp)
{
    char key[32];
    snprintf(key, sizeof key, "threshold.%d", type);
    return get_uint(ml_gpu(device), key, temp, 10) ? OK : NOT_SUPPORTED;
}

int nvmlDeviceGetTemperature(void *device, int sensor, unsigned int *temp)
{
    return sensor == 0 && get_uint(ml_gpu(device), "temperature", temp, 10) ? OK : NOT_SUPPORTED;
}

typedef struct { unsigned int gpu, memory; } nvmlUtilization_t;

int nvmlDeviceGetUtilizationRates(void *device, nvmlUtilization_t *util)
{
    record *r = ml_gpu(device);
    return get_uint(r, "utilGpu", &util->gpu, 10) && get_uint(r, "utilMemory", &util->memory, 10) ? OK : NOT_SUPPORTED;
}

typedef struct { unsigned long long total, free, used; } nvmlMemory_t;

int nvmlDeviceGetMemoryInfo(void *device, nvmlMemory_t *memory)
{
    record *r = ml_gpu(device);
    return get_ull(r, "memTotal", &memory->total) && get_ull(r, "memFree", &memory->free) && get_ull(r, "memUsed", &memory->used) ? OK : NOT_SUPPORTED;
}

int nvmlDeviceGetEncoderUtilization(void *device, unsigned int *util, unsigned int *period)
{
    *period = 1000000;
    return get_uint(ml_gpu(device), "encoder", util, 10) ? OK : NOT_SUPPORTED;
}

int nvmlDeviceGetDecoderUtilization(void *device, unsigned int *util, unsigned int *period)
{
    *period = 1000000;
    return get_uint(ml_gpu(device), "decoder", util, 10) ? OK : NOT_SUPPORTED;
}

int nvmlDeviceGetCurrentClocksThrottleReasons(void *device, unsigned long long *reasons)
{
    return get_ull(ml_gpu(device), "throttle", reasons) ? OK : NOT_SUPPORTED;
}

/* ---- NVAPI ---- */

int NvAPI_Initialize(void) { return load() >= 0 ? OK : -6 /* NVAPI_NVIDIA_DEVICE_NOT_FOUND */; }

int NvAPI_EnumPhysicalGPUs(void **handles, unsigned int *count)
{
    if (load() < 0) return -6;
    for (int i = 0; i < gpu_count; i++) handles[i] = (void *)(long)(i + 1);
    *count = (unsigned int)gpu_count;
    return OK;
}

int NvAPI_GPU_GetBusId(void *gpu, unsigned int *busId) { return get_uint(api_gpu(gpu), "busId", busId, 10) ? OK : API_ERROR; }

int NvAPI_GPU_GetBusType(void *gpu, int *busType) { return get_uint(api_gpu(gpu), "busType", (unsigned int *)busType, 10) ? OK : API_ERROR; }

int NvAPI_GPU_GetGPUType(void *gpu, int *gpuType) { return get_uint(api_gpu(gpu), "gpuType", (unsigned int *)gpuType, 10) ? OK : API_ERROR; }

int NvAPI_GPU_GetPCIIdentifiers(void *gpu, unsigned int *deviceId, unsigned int *subSystemId, unsigned int *revisionId, unsigned int *extDeviceId)
{
    record *r = api_gpu(gpu);
    unsigned int dev = 0, ven = 0x10DE;
    if (!get_uint(r, "deviceId", &dev, 16) || !get_uint(r, "subSystemId", subSystemId, 16)) return API_ERROR;
    get_uint(r, "vendorId", &ven, 16);
    *deviceId = (dev << 16) | ven;
    *revisionId = 0xA1;
    *extDeviceId = dev;
    return OK;
}

int NvAPI_GPU_GetFullName(void *gpu, char *name) { return get_str(api_gpu(gpu), "name", name, 64) ? OK : API_ERROR; }

int NvAPI_GPU_GetShortName(void *gpu, char *name) { return get_str(api_gpu(gpu), "shortName", name, 64) ? OK : API_ERROR; }

int NvAPI_GPU_GetVbiosVersionString(void *gpu, char *version) { return get_str(api_gpu(gpu), "vbios", version, 64) ? OK : API_ERROR; }

int NvAPI_GPU_GetPCIEInfo(void *gpu, unsigned int *generation, unsigned int *transferRate, unsigned int *lanes)
{
    record *r = api_gpu(gpu);
    return get_uint(r, "pcieGen", generation, 10) && get_uint(r, "pcieRate", transferRate, 10) && get_uint(r, "pcieLanes", lanes, 10) ? OK : API_ERROR;
}

int NvAPI_GPU_GetFillRates(void *gpu, unsigned int *pixelRate, unsigned int *textureRate)
{
    record *r = api_gpu(gpu);
    return get_uint(r, "pixelFill", pixelRate, 10) && get_uint(r, "textureFill", textureRate, 10) ? OK : API_ERROR;
}

int NvAPI_GPU_GetAllClockFrequencies(void *gpu, int clockType, int domain, unsigned int *frequencyKHz)
{
    char key[32];
    snprintf(key, sizeof key, "clock.%d.%d", clockType, domain);
    return get_uint(api_gpu(gpu), key, frequencyKHz, 10) ? OK : API_ERROR;
}

int NvAPI_GPU_GetMemoryInfo(void *gpu, unsigned int *dedicatedKB, unsigned int *availableKB, unsigned int *systemKB, unsigned int *sharedKB)
{
    record *r = api_gpu(gpu);
    return get_uint(r, "dedicatedKB", dedicatedKB, 10) && get_uint(r, "availableKB", availableKB, 10)
        && get_uint(r, "systemKB", systemKB, 10) && get_uint(r, "sharedKB", sharedKB, 10) ? OK : API_ERROR;
}

int NvAPI_GPU_GetRamType(void *gpu, int *ramType) { return get_uint(api_gpu(gpu), "ramType", (unsigned int *)ramType, 10) ? OK : API_ERROR; }

int NvAPI_GPU_GetRamBusWidth(void *gpu, unsigned int *width) { return get_uint(api_gpu(gpu), "ramBusWidth", width, 10) ? OK : API_ERROR; }

int NvAPI_GPU_GetGpuCoreCount(void *gpu, unsigned int *count) { return get_uint(api_gpu(gpu), "cores", count, 10) ? OK : API_ERROR; }

int NvAPI_GPU_GetGpuShaderCount(void *gpu, unsigned int *count) { return get_uint(api_gpu(gpu), "shaders", count, 10) ? OK : API_ERROR; }

int NvAPI_GPU_GetECCStatusInfo(void *gpu, int *supported, int *enabled)
{
    record *r = api_gpu(gpu);
    return get_uint(r, "eccSupported", (unsigned int *)supported, 10) && get_uint(r, "eccEnabled", (unsigned int *)enabled, 10) ? OK : API_ERROR;
}

int NvAPI_GPU_GetECCErrorInfo(void *gpu, unsigned long long *singleBit, unsigned long long *doubleBit)
{
    record *r = api_gpu(gpu);
    return get_ull(r, "eccSingle", singleBit) && get_ull(r, "eccDouble", doubleBit) ? OK : API_ERROR;
}

int NvAPI_GPU_GetDynamicPstatesInfoEx(void *gpu, int domain, unsigned int *percentage)
{
    char key[32];
    snprintf(key, sizeof key, "util.%d", domain);
    return get_uint(api_gpu(gpu), key, percentage, 10) ? OK : API_ERROR;
}

int NvAPI_SYS_GetDriverAndBranchVersion(unsigned int *version, char *branch)
{
    if (load() < 0 || !get_uint(&sys_record, "driver", version, 10)) return API_ERROR;
    if (!get_str(&sys_record, "branch", branch, 64)) branch[0] = '\0';
    return OK;
}

int NvAPI_D3D11_MultiGPU_GetCaps(unsigned int *maxGpus) { return load() >= 0 && get_uint(&sys_record, "multiGpus", maxGpus, 10) ? OK : API_ERROR; }
