/*
 * Supplies the fixed catalogue of development tools, with each entry's name, language,
 * description, install commands, category and probe settings. SeedEntries builds a new list of
 * DevToolCatalogEntry objects on every call, kept in the order written, so callers never share one
 * list instance across calls. Every item goes through one of the two private helpers. Entry copies
 * its arguments onto the object and fills in defaults. Gui calls Entry with the version arguments
 * cleared and the GUI flag set. Each item's install commands come from PlatformCommands.Of with
 * three strings: in most items these are a winget, a brew and an apt-or-snap command in that
 * order, though some slots are empty or use pip, npm, go or curl instead.
 */
namespace Lorlato.App.ViewModels;

using Lorlato.Core.Models;

/// <summary>
/// Built-in development-tool catalogue.
/// </summary>
public static class DevToolsSeed
{
    /// <summary>
    /// Gets the seed entries.
    /// </summary>
    public static IReadOnlyList<DevToolCatalogEntry> SeedEntries() => new List<DevToolCatalogEntry>
    {
        Entry(".NET SDK 10", "C# / .NET", "Compiler, runtime, and SDK for C#/.NET builds and debugging.",
            PlatformCommands.Of("winget install Microsoft.DotNet.SDK.10", "brew install --cask dotnet-sdk", "sudo apt install dotnet-sdk-10.0")),

        Entry("Node.js LTS", "JavaScript / TypeScript", "JavaScript runtime + npm for web toolchains and language servers.",
            PlatformCommands.Of("winget install OpenJS.NodeJS.LTS", "brew install node@lts", "sudo apt install nodejs npm")),

        Entry("Python 3.12", "Python", "Python interpreter and pip for scripts, venvs, and debugpy.",
            PlatformCommands.Of("winget install Python.Python.3.12", "brew install python@3.12", "sudo apt install python3 python3-pip")),

        Entry("Go", "Go", "Go compiler and toolchain for fast native builds.",
            PlatformCommands.Of("winget install GoLang.Go", "brew install go", "sudo apt install golang-go"), versionArgs: "version"),

        Entry("Rustup + Cargo", "Rust", "Rust compiler, cargo build system, and rustfmt.",
            PlatformCommands.Of("winget install Rustlang.Rustup", "brew install rustup", "curl --proto '=https' --tlsv1.2 -sSf https://sh.rustup.rs | sh")),

        Entry("JDK 21", "Java", "Microsoft OpenJDK for Java compilation and Maven/Gradle builds.",
            PlatformCommands.Of("winget install Microsoft.OpenJDK.21", "brew install openjdk@21", "sudo apt install openjdk-21-jdk"), versionArgs: "-version"),

        Entry("Dart SDK", "Dart", "Dart compiler and pub package manager (Flutter companion).",
            PlatformCommands.Of("winget install Google.DartSDK", "brew install dart", "sudo apt install dart")),

        Entry("Ruby + DevKit", "Ruby", "Ruby interpreter with a dev kit for native gems.",
            PlatformCommands.Of("winget install RubyInstallerTeam.RubyWithDevKit.3.3", "brew install ruby", "sudo apt install ruby-full")),

        Entry("WinLibs GCC", "C / C++", "GCC/G++ toolchain for compiling C and C++ locally.",
            PlatformCommands.Of("winget install BrechtSanders.WinLibs.POSIX.UCRT", "brew install gcc", "sudo apt install build-essential")),

        Entry("Git", "Version control", "Git CLI for source control operations beyond the embedded engine.",
            PlatformCommands.Of("winget install Git.Git", "brew install git", "sudo apt install git")),

        Gui("Docker Desktop", "DevOps", "Containers for dev-environments and isolated toolchains.",
            PlatformCommands.Of("winget install Docker.DockerDesktop", "brew install --cask docker", "sudo apt install docker.io"),
            "Toolchain"),

        Entry("debugpy", "Python (DAP debugger)", "Debug Adapter Protocol server for line-by-line Python debugging.",
            PlatformCommands.Of("pip install debugpy", "pip3 install debugpy", "pip3 install debugpy"),
            "Debugger"),

        Entry("Delve", "Go (DAP debugger)", "Delve debugger with DAP mode for line-by-line Go debugging.",
            PlatformCommands.Of("go install github.com/go-delve/delve/cmd/dlv@latest", "go install github.com/go-delve/delve/cmd/dlv@latest", "go install github.com/go-delve/delve/cmd/dlv@latest"),
            "Debugger"),

        Entry("ripgrep", "Search", "Blazing-fast code search engine used for workspace-wide find.",
            PlatformCommands.Of("winget install BurntSushi.ripgrep.MSVC", "brew install ripgrep", "sudo apt install ripgrep"), "Utility"),

        Entry("jq", "Utility", "Command-line JSON processor for inspecting API responses.",
            PlatformCommands.Of("winget install jqlang.jq", "brew install jq", "sudo apt install jq"), "Utility"),

        Entry("fd", "Utility", "Fast, user-friendly alternative to find for file discovery.",
            PlatformCommands.Of("winget install sharkdp.fd", "brew install fd", "sudo apt install fd-find"), "Utility"),

        Entry("bat", "Utility", "cat clone with syntax highlighting and Git integration.",
            PlatformCommands.Of("winget install sharkdp.bat", "brew install bat", "sudo apt install bat"), "Utility"),

        Entry("fzf", "Utility", "Fuzzy finder for interactive filtering of any list.",
            PlatformCommands.Of("winget install junegunn.fzf", "brew install fzf", "sudo apt install fzf"), "Utility"),

        Entry("7-Zip", "Utility", "Archive tool for extracting and creating compressed files.",
            PlatformCommands.Of("winget install 7zip.7zip", "brew install sevenzip", "sudo apt install p7zip-full"),
            "Utility", string.Empty, string.Empty, false, true),

        Gui("Windows Terminal", "Utility", "Modern tabbed terminal host with GPU-accelerated rendering.",
            PlatformCommands.Of("winget install Microsoft.WindowsTerminal", "", ""), "Utility",
            "https://github.com/microsoft/terminal"),

        Entry("PowerShell 7", "Utility", "Cross-platform PowerShell with modern syntax and speed.",
            PlatformCommands.Of("winget install Microsoft.PowerShell", "brew install --cask powershell", "sudo apt install powershell"), "Utility"),

        Entry("CMake", "Build system", "Cross-platform build system generator used by most C/C++ projects.",
            PlatformCommands.Of("winget install Kitware.CMake", "brew install cmake", "sudo apt install cmake"), "Build"),

        Entry("Ninja", "Build system", "Small, fast build executor that CMake drives for quick rebuilds.",
            PlatformCommands.Of("winget install Ninja-build.Ninja", "brew install ninja", "sudo apt install ninja-build"), "Build"),

        Entry("Make", "Build system", "GNU Make for classic Makefile-driven projects.",
            PlatformCommands.Of("winget install ezwinports.make", "xcode-select --install", "sudo apt install make"), "Build"),

        Entry("MSYS2", "C / C++", "Unix-like environment with pacman, and the practical way to get GDB and binutils on Windows.",
            PlatformCommands.Of("winget install MSYS2.MSYS2", string.Empty, string.Empty), "Toolchain", "https://www.msys2.org/"),

        Entry("LLVM / Clang", "C / C++", "Clang compiler, clangd language server, and LLVM tooling.",
            PlatformCommands.Of("winget install LLVM.LLVM", "brew install llvm", "sudo apt install clang lld"), "Compiler"),

        Entry("Zig", "Zig", "Zig compiler, which also ships a drop-in C/C++ cross-compiler.",
            PlatformCommands.Of("winget install zig.zig", "brew install zig", "sudo apt install zig"), "Compiler"),

        Entry("Deno", "TypeScript", "Secure TypeScript runtime with built-in tooling and no node_modules.",
            PlatformCommands.Of("winget install DenoLand.Deno", "brew install deno", "curl -fsSL https://deno.land/install.sh | sh"), "Runtime"),

        Entry("Bun", "JavaScript / TypeScript", "Fast all-in-one JavaScript runtime, bundler, and test runner.",
            PlatformCommands.Of("winget install Oven-sh.Bun", "brew install oven-sh/bun/bun", "curl -fsSL https://bun.sh/install | bash"), "Runtime"),

        Entry("pnpm", "JavaScript / TypeScript", "Disk-efficient package manager for large monorepos.",
            PlatformCommands.Of("winget install pnpm.pnpm", "brew install pnpm", "npm install -g pnpm"), "Runtime"),

        Entry("Yarn", "JavaScript / TypeScript", "Alternative package manager with workspaces support.",
            PlatformCommands.Of("winget install Yarn.Yarn", "brew install yarn", "npm install -g yarn"), "Runtime"),

        Entry("PHP", "PHP", "PHP runtime and Composer-ready CLI for web backends.",
            PlatformCommands.Of("winget install PHP.PHP.8.3", "brew install php", "sudo apt install php-cli composer"), "Runtime"),

        Entry("Kotlin", "Kotlin", "Kotlin compiler and command-line tooling for JVM and native.",
            PlatformCommands.Of(string.Empty, "brew install kotlin", "sudo snap install kotlin --classic"), "Compiler", "https://kotlinlang.org/docs/command-line.html"),

        Entry("Swift", "Swift", "Swift toolchain, including the package manager.",
            PlatformCommands.Of("winget install Swift.Toolchain", "xcode-select --install", "sudo apt install swift"), "Compiler"),

        Entry("Perl", "Perl", "Perl interpreter, still widely used in build and text tooling.",
            PlatformCommands.Of("winget install StrawberryPerl.StrawberryPerl", "brew install perl", "sudo apt install perl"), "Runtime", versionArgs: "-v"),

        Entry("Lua", "Lua", "Lightweight scripting runtime used for embedding and config.",
            PlatformCommands.Of("winget install DEVCOM.Lua", "brew install lua", "sudo apt install lua5.4"), "Runtime"),

        Entry("R", "R", "Statistical computing runtime for data analysis projects.",
            PlatformCommands.Of("winget install RProject.R", "brew install r", "sudo apt install r-base"), "Runtime"),

        Entry("Julia", "Julia", "High-performance numerical and scientific computing language.",
            PlatformCommands.Of("winget install Julialang.Julia", "brew install --cask julia", "curl -fsSL https://install.julialang.org | sh"), "Runtime"),

        Entry("kubectl", "Kubernetes", "Kubernetes command-line client for cluster operations.",
            PlatformCommands.Of("winget install Kubernetes.kubectl", "brew install kubectl", "sudo snap install kubectl --classic"), "DevOps"),

        Entry("Helm", "Kubernetes", "Package manager for Kubernetes application charts.",
            PlatformCommands.Of("winget install Helm.Helm", "brew install helm", "sudo snap install helm --classic"), "DevOps"),

        Entry("Terraform", "Infrastructure", "Declarative infrastructure-as-code provisioning tool.",
            PlatformCommands.Of("winget install Hashicorp.Terraform", "brew install terraform", "sudo apt install terraform"), "DevOps"),

        Entry("AWS CLI", "Cloud", "Command-line access to Amazon Web Services.",
            PlatformCommands.Of("winget install Amazon.AWSCLI", "brew install awscli", "sudo snap install aws-cli --classic"), "Cloud"),

        Entry("Azure CLI", "Cloud", "Command-line access to Microsoft Azure.",
            PlatformCommands.Of("winget install Microsoft.AzureCLI", "brew install azure-cli", "curl -sL https://aka.ms/InstallAzureCLIDeb | sudo bash"), "Cloud"),

        Entry("gcloud CLI", "Cloud", "Command-line access to Google Cloud Platform.",
            PlatformCommands.Of("winget install Google.CloudSDK", "brew install --cask google-cloud-sdk", "sudo snap install google-cloud-cli --classic"), "Cloud"),

        Entry("Podman", "DevOps", "Daemonless container engine, a drop-in Docker alternative.",
            PlatformCommands.Of("winget install RedHat.Podman", "brew install podman", "sudo apt install podman"), "DevOps"),

        Entry("PostgreSQL", "Database", "PostgreSQL server and psql client for local database work.",
            PlatformCommands.Of("winget install PostgreSQL.PostgreSQL.16", "brew install postgresql@16", "sudo apt install postgresql"), "Database"),

        Entry("SQLite", "Database", "Embedded SQL database engine and command-line shell.",
            PlatformCommands.Of("winget install SQLite.SQLite", "brew install sqlite", "sudo apt install sqlite3"), "Database"),

        Entry("Redis", "Database", "In-memory key-value store, commonly used for caching.",
            PlatformCommands.Of("winget install Redis.Redis", "brew install redis", "sudo apt install redis-server"), "Database"),

        Gui("Visual Studio Build Tools", "C++ / .NET", "MSVC compiler and Windows SDK without the full Visual Studio IDE.",
            PlatformCommands.Of("winget install Microsoft.VisualStudio.2022.BuildTools", "", ""), "Compiler",
            "https://visualstudio.microsoft.com/downloads/"),

        Gui("Windows SDK", "Windows", "Windows headers, libraries, and tools for native development.",
            PlatformCommands.Of("winget install Microsoft.WindowsSDK.10.0.22621", "", ""), "SDK",
            "https://developer.microsoft.com/windows/downloads/windows-sdk/"),

        Entry("DirectX Shader Compiler", "Graphics", "dxc compiler for HLSL shaders targeting DirectX and Vulkan.",
            PlatformCommands.Of("winget install Microsoft.DirectX.ShaderCompiler", "brew install --cask directx-shader-compiler", "sudo apt install directx-shader-compiler"), "Graphics"),

        Gui("Vulkan SDK", "Graphics", "Vulkan headers, validation layers, and shader tooling.",
            PlatformCommands.Of("winget install KhronosGroup.VulkanSDK", "brew install --cask vulkan-sdk", "sudo apt install vulkan-sdk"),
            "Graphics"),

        Gui("CUDA Toolkit", "GPU", "NVIDIA CUDA compiler and libraries for GPU compute.",
            PlatformCommands.Of("winget install Nvidia.CUDA", "brew install --cask cuda", "sudo apt install nvidia-cuda-toolkit"),
            "GPU"),

        Entry("OpenCL Headers", "GPU", "OpenCL headers and loader for cross-vendor GPU compute.",
            PlatformCommands.Of(string.Empty, "brew install opencl-headers", "sudo apt install opencl-headers ocl-icd-opencl-dev"), "GPU", "https://github.com/KhronosGroup/OpenCL-Headers"),

        Entry("NASM", "Assembly (x86/x64, Intel syntax)", "Netwide Assembler - the common choice for x86/x64, Intel syntax.",
            PlatformCommands.Of("winget install NASM.NASM", "brew install nasm", "sudo apt install nasm"), "Assembler", versionArgs: "-v"),

        Entry("FASM", "Assembly (x86/x64, Intel syntax)", "Flat Assembler - compact and fast, self-contained, Intel syntax.",
            PlatformCommands.Of("winget install fasm.fasm", "brew install fasm", "sudo apt install fasm"), "Assembler"),

        Entry("GNU as (binutils)", "Assembly (GAS, Intel + AT&T)", "The GNU assembler: reads BOTH Intel and AT&T dialects. Ships with binutils.",
            PlatformCommands.Of("winget install MSYS2.MSYS2", "brew install binutils", "sudo apt install binutils"), "Assembler", "https://www.gnu.org/software/binutils/"),

        Entry("GDB", "Debugger (native + assembly)", "GNU debugger for native and assembly code, with DAP and register/disassembly views.",
            PlatformCommands.Of("winget install MSYS2.MSYS2", "brew install gdb", "sudo apt install gdb"), "Debugger", "https://www.sourceware.org/gdb/"),

        Entry("RISC-V toolchain", "Assembly (RISC-V)", "riscv64-unknown-elf binutils and GCC for RISC-V bare-metal work.",
            PlatformCommands.Of(string.Empty, "brew install riscv64-elf-gcc", "sudo apt install gcc-riscv64-unknown-elf binutils-riscv64-unknown-elf"), "Toolchain", "https://github.com/riscv-collab/riscv-gnu-toolchain", "--version", false, false),

        Entry("LLDB", "Debugger", "LLVM debugger, pairs with Clang and Swift.",
            PlatformCommands.Of("winget install LLVM.LLVM", "xcode-select --install", "sudo apt install lldb"), "Debugger"),

        Gui("WinDbg", "Debugger (Windows kernel)", "Windows kernel and user-mode debugger with time-travel support.",
            PlatformCommands.Of("winget install Microsoft.WinDbg", string.Empty, string.Empty), "Debugger",
            "https://learn.microsoft.com/windows-hardware/drivers/debugger/"),

        Entry("AVR-GCC", "Embedded (AVR / Arduino)", "avr-gcc and avr-libc for AVR microcontrollers (Arduino Uno, Mega, ATtiny).",
            PlatformCommands.Of("winget install ZakKemble.avr-gcc", "brew install avr-gcc", "sudo apt install gcc-avr avr-libc"), "Embedded"),

        Entry("AVRDUDE", "Embedded (AVR flashing)", "Uploads firmware to AVR chips over USBasp, AVRISP and Arduino bootloaders (8.3; avr-gcc bundles 8.2).",
            PlatformCommands.Of("winget install AVRDudes.AVRDUDE", "brew install avrdude", "sudo apt install avrdude"), "Embedded"),

        Entry("SDCC", "Embedded (8051 / PIC / Z80)", "Small Device C Compiler - C for 8051, PIC, Z80 and other 8-bit targets.",
            PlatformCommands.Of("winget install SDCC.SDCC", "brew install sdcc", "sudo apt install sdcc"), "Embedded"),

        Entry("ESP-IDF", "Embedded (ESP32 / ESP8266)", "Espressif IoT Development Framework: Xtensa/RISC-V cross toolchain, and its installer.",
            PlatformCommands.Of("winget install Espressif.EIM-CLI", "brew install esp-idf", "sudo apt install esp-idf"), "Embedded", "https://docs.espressif.com/projects/esp-idf/"),

        Entry("Arm GNU Toolchain", "Embedded (ARM Cortex-M)", "arm-none-eabi GCC for STM32, RP2040, nRF and other Cortex-M boards.",
            PlatformCommands.Of("winget install Arm.ArmGnuToolchain", "brew install --cask gcc-arm-embedded", "sudo apt install gcc-arm-none-eabi"), "Embedded"),

        Entry("OpenOCD", "Embedded (on-chip debugging)", "On-chip debugger for ARM, RISC-V and ESP: flash and single-step real hardware.",
            PlatformCommands.Of("winget install xpack-dev-tools.openocd-xpack", "brew install open-ocd", "sudo apt install openocd"), "Embedded"),

        Entry("MSP430 GCC", "Embedded / MSP430", "TI MSP430 compiler for ultra-low-power 16-bit microcontrollers.",
            PlatformCommands.Of(string.Empty, "brew install --cask gcc-arm-embedded", "sudo apt install gcc-msp430"), "Embedded / IoT", "https://www.ti.com/tool/MSP430-GCC-OPENSOURCE"),

        Entry("mspdebug", "Embedded / MSP430", "Debugger and flash programmer for TI MSP430 chips (fet, rf2500, tilib).",
            PlatformCommands.Of(string.Empty, "brew install mspdebug", "sudo apt install mspdebug"), "Embedded / IoT", "https://github.com/dlbeer/mspdebug"),

        Entry("STM32CubeCLT", "Embedded / STM32", "STM32Cube command-line toolset: arm-none-eabi GCC, GDB and STM32CubeProgrammer.",
            PlatformCommands.Of(string.Empty, "brew install --cask stm32cubeclt", string.Empty), "Embedded / IoT", "https://www.st.com/en/development-tools/stm32cubeclt.html"),

        Entry("stlink-tools", "Embedded / STM32", "Flashing and debugging utility for ST-LINK programmers.",
            PlatformCommands.Of(string.Empty, "brew install stlink", "sudo apt install stlink-tools"), "Embedded / IoT", "https://github.com/stlink-org/stlink"),

        Entry("Pico SDK", "Embedded / RP2040", "SDK and tools for the RP2040/RP2350 (Raspberry Pi Pico).",
            PlatformCommands.Of(string.Empty, "brew install --cask gcc-arm-embedded", "sudo apt install gcc-arm-none-eabi"), "Embedded / IoT", "https://github.com/raspberrypi/pico-sdk"),

        Entry("picotool", "Embedded / RP2040", "Inspects and flashes RP2040/RP2350 binaries over USB.",
            PlatformCommands.Of(string.Empty, "brew install picotool", "sudo apt install picotool"), "Embedded / IoT", "https://github.com/raspberrypi/picotool"),

        Entry("gputils", "Embedded / PIC", "GNU PIC utilities: gpasm, gplink and gpdasm for Microchip PIC10-18.",
            PlatformCommands.Of(string.Empty, "brew install gputils", "sudo apt install gputils"), "Embedded / IoT", "https://gputils.sourceforge.io/"),

        Entry("TI UniFlash", "Embedded / MSP430", "Cross-family flashing tool for TI MCUs (MSP430, C2000, SimpleLink).",
            PlatformCommands.Of(string.Empty, string.Empty, string.Empty), "Embedded / IoT", "https://www.ti.com/tool/UNIFLASH"),

        Entry("Zephyr SDK", "Embedded / RTOS", "Toolchain and RTOS for Cortex-M, RISC-V and x86 embedded boards.",
            PlatformCommands.Of(string.Empty, "brew install cmake ninja dtc", "sudo apt install cmake ninja-build device-tree-compiler"), "Embedded / IoT", "https://github.com/zephyrproject-rtos/sdk-ng"),

        Entry("pyOCD", "Embedded / ARM", "CMSIS-DAP based flashing and debugging for ARM Cortex-M boards.",
            PlatformCommands.Of("pip install pyocd", "pip install pyocd", "pip install pyocd"), "Embedded / IoT", "https://github.com/pyocd/pyOCD"),

        Entry("QEMU (embedded)", "Embedded / Emulation", "Emulates ARM, RISC-V, AVR and x86 boards without hardware.",
            PlatformCommands.Of("winget install SoftwareFreedomConservancy.QEMU", "brew install qemu", "sudo apt install qemu-system"), "Embedded / IoT", "https://www.qemu.org/download/"),

        Entry("Renode", "Embedded / Emulation", "Multi-node embedded system simulator for Cortex-M, RISC-V and more.",
            PlatformCommands.Of(string.Empty, string.Empty, string.Empty), "Embedded / IoT", "https://renode.io/"),

        Entry("PlatformIO", "Embedded (multi-platform)", "One build/upload system covering AVR, ESP, STM32, RP2040 and hundreds of boards.",
            PlatformCommands.Of("pip install platformio", "pip3 install platformio", "pip3 install platformio"), "Embedded", "https://platformio.org/install/cli"),

        Gui("Sysinternals Suite", "Diagnostics", "Process Explorer, Procmon, and the rest of the Sysinternals tools.",
            PlatformCommands.Of("winget install Microsoft.Sysinternals.Suite", "", ""), "Diagnostics",
            "https://learn.microsoft.com/sysinternals/downloads/sysinternals-suite"),

        Gui("Process Monitor", "Diagnostics", "Real-time file, registry, and process activity tracing.",
            PlatformCommands.Of("winget install Microsoft.Sysinternals.ProcessMonitor", "", ""), "Diagnostics",
            "https://learn.microsoft.com/sysinternals/downloads/procmon"),

        Gui("Wireshark", "Network", "Packet capture and protocol analysis for network debugging.",
            PlatformCommands.Of("winget install WiresharkFoundation.Wireshark", "brew install --cask wireshark", "sudo apt install wireshark"), "Network"),

        Entry("Nmap", "Network", "Network discovery and port scanning for service inspection.",
            PlatformCommands.Of("winget install Insecure.Nmap", "brew install nmap", "sudo apt install nmap"), "Network"),

        Entry("curl", "Network", "Command-line HTTP client for testing endpoints.",
            PlatformCommands.Of("winget install cURL.cURL", "brew install curl", "sudo apt install curl"), "Network"),

        Entry("wget", "Network", "Non-interactive file downloader for scripts and CI.",
            PlatformCommands.Of("winget install GNU.Wget2", "brew install wget", "sudo apt install wget"), "Network"),

        Entry("OpenSSH", "Network", "SSH client and server for secure remote access.",
            PlatformCommands.Of("winget install Microsoft.OpenSSH.Preview", "brew install openssh", "sudo apt install openssh-client"), "Network", versionArgs: "-V"),

        Gui("PuTTY", "Network", "SSH and serial terminal client with key management.",
            PlatformCommands.Of("winget install PuTTY.PuTTY", "brew install --cask putty", "sudo apt install putty"), "Network"),

        Gui("MobaXterm", "Network", "Terminal with built-in X server and session manager.",
            PlatformCommands.Of("winget install Mobatek.MobaXterm", "", ""), "Network",
            "https://mobaxterm.mobatek.net/download.html"),

        Gui("WinSCP", "Network", "SFTP and SCP client with a dual-pane file browser.",
            PlatformCommands.Of("winget install WinSCP.WinSCP", "brew install --cask winscp", "sudo apt install winscp"), "Network"),

        Entry("rclone", "Storage", "Syncs files across cloud storage providers from the command line.",
            PlatformCommands.Of("winget install Rclone.Rclone", "brew install rclone", "sudo apt install rclone"), "Storage"),

        Gui("Azure Storage Explorer", "Storage", "GUI for browsing Azure blobs, queues, and tables.",
            PlatformCommands.Of("winget install Microsoft.Azure.StorageExplorer", "brew install --cask microsoft-azure-storage-explorer", "sudo snap install storage-explorer"), "Storage"),

        Entry("MinIO Client", "Storage", "S3-compatible object storage client for local and cloud buckets.",
            PlatformCommands.Of("winget install MinIO.Client", "brew install minio-mc", "curl -O https://dl.min.io/client/mc/release/linux-amd64/mc && chmod +x mc && sudo mv mc /usr/local/bin/"), "Storage"),

        Entry("DVC", "Data", "Data version control for datasets and model artefacts.",
            PlatformCommands.Of("pip install dvc", "pip3 install dvc", "pip3 install dvc"), "Data"),

        Entry("MLflow", "ML", "Experiment tracking and model registry for machine learning.",
            PlatformCommands.Of("pip install mlflow", "pip3 install mlflow", "pip3 install mlflow"), "ML"),

        Entry("Ollama", "ML", "Runs local large language models with a simple CLI and API.",
            PlatformCommands.Of("winget install Ollama.Ollama", "brew install ollama", "curl -fsSL https://ollama.com/install.sh | sh"), "ML"),

        Entry("FFmpeg", "Media", "Audio and video conversion, streaming, and inspection.",
            PlatformCommands.Of("winget install Gyan.FFmpeg", "brew install ffmpeg", "sudo apt install ffmpeg"), "Media", versionArgs: "-version"),

        Entry("ImageMagick", "Media", "Image conversion, resizing, and batch processing.",
            PlatformCommands.Of("winget install ImageMagick.ImageMagick", "brew install imagemagick", "sudo apt install imagemagick"), "Media", versionArgs: "-version"),

        Entry("Pandoc", "Docs", "Converts between Markdown, DOCX, PDF, and dozens of formats.",
            PlatformCommands.Of("winget install JohnMacFarlane.Pandoc", "brew install pandoc", "sudo apt install pandoc"), "Docs"),

        Entry("Mermaid CLI", "Docs", "Renders Mermaid diagrams to SVG and PNG from the command line.",
            PlatformCommands.Of("npm install -g @mermaid-js/mermaid-cli", "npm install -g @mermaid-js/mermaid-cli", "npm install -g @mermaid-js/mermaid-cli"), "Docs"),

        Entry("Doxygen", "Docs", "Generates API documentation from annotated source.",
            PlatformCommands.Of("winget install DimitriVanHeesch.Doxygen", "brew install doxygen", "sudo apt install doxygen"), "Docs"),

        Entry("Sphinx", "Docs", "Python documentation generator with cross-references.",
            PlatformCommands.Of("pip install sphinx", "pip3 install sphinx", "pip3 install sphinx"), "Docs"),

        Entry("MkDocs", "Docs", "Static documentation site generator from Markdown.",
            PlatformCommands.Of("pip install mkdocs mkdocs-material", "pip3 install mkdocs mkdocs-material", "pip3 install mkdocs mkdocs-material"), "Docs"),
    };

    /// <summary>
    /// Copies each argument onto the matching property of a new DevToolCatalogEntry, with no
    /// checks, trimming or deduplication, so a value passed here is stored exactly as given. The
    /// defaults are Category "Toolchain", an empty DownloadPage, VersionArgs "--version", and both
    /// flags false. A named argument overrides just one default: Go passes versionArgs: "version"
    /// and keeps Category "Toolchain". The 7-Zip item passes all four trailing values positionally,
    /// so its DownloadPage and VersionArgs are empty, IsGuiApplication is false and
    /// ProbeWithoutArguments is true. It is the one item in the list that sets
    /// ProbeWithoutArguments.
    /// </summary>
    private static DevToolCatalogEntry Entry(
        string name,
        string language,
        string description,
        PlatformCommands installCommands,
        string category = "Toolchain",
        string downloadPage = "",
        string versionArgs = "--version",
        bool isGui = false,
        bool probeWithoutArguments = false) =>
        new()
        {
            Name = name,
            Language = language,
            Description = description,
            InstallCommands = installCommands,
            Category = category,
            DownloadPage = downloadPage,
            VersionArgs = versionArgs,
            IsGuiApplication = isGui,
            ProbeWithoutArguments = probeWithoutArguments,
        };

    /// <summary>
    /// Builds an entry through Entry with VersionArgs forced to an empty string and
    /// IsGuiApplication forced to true. ProbeWithoutArguments is always left false, because this
    /// helper has no parameter for it. Category and downloadPage keep the same defaults as in
    /// Entry. For example, the Docker Desktop call gives Category "Toolchain", an empty
    /// DownloadPage, empty VersionArgs and the GUI flag set. The WinDbg call also sets a category
    /// and a download page. Windows Terminal is built here rather than with Entry, so it gets empty
    /// VersionArgs even though its install commands match the pattern of Entry items.
    /// </summary>
    private static DevToolCatalogEntry Gui(
        string name,
        string language,
        string description,
        PlatformCommands installCommands,
        string category = "Toolchain",
        string downloadPage = "") =>
        Entry(name, language, description, installCommands, category, downloadPage, versionArgs: string.Empty, isGui: true);
}
