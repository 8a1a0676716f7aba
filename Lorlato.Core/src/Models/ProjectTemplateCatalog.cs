/*
 * Holds a fixed, in-code set of starter projects and answers lookups over it. Each entry is a
 * ProjectTemplate carrying a language, a kind, target platforms and the full text of every file to
 * write. Build creates the whole list and All exposes it. Languages, ForLanguage, PlatformsFor and
 * Find each call All and filter or project its result. Every comparison of language, platform and
 * kind is ordinal and ignores case, and every result follows the order in which Build lists the
 * templates. The class keeps no fields, so the methods can be called in any order.
 */
namespace Lorlato.Core.Models;

/// <summary>
/// Built-in project scaffolds, organised by language and platform.
///
/// ELI5: A separate file for the catalogue keeps ProjectTemplate itself short and lets this
/// list grow without having to demolish the class file to do it.
/// </summary>
public static class ProjectTemplateCatalog
{
    /// <summary>
    /// Returns Build's result directly, so each call constructs a new list holding new
    /// ProjectTemplate objects. A caller that changes a returned template changes only that
    /// instance, and later calls see the catalogue as written below. The cost is a full rebuild of
    /// all thirteen templates on every call, including each call made through the helper methods
    /// that follow.
    /// </summary>
    public static IReadOnlyList<ProjectTemplate> All() => Build();

    /// <summary>
    /// Takes each template's Language and drops repeats, ignoring case. Distinct in LINQ to Objects
    /// yields each value the first time it is met, so the order is that of first appearance in
    /// Build. With the current list that gives eight names: C, Assembly, C#, Rust, Go, Python,
    /// TypeScript, Web. C and Assembly each appear once even though their templates are not
    /// adjacent: the AVR template, which is C, sits after the two Assembly console apps, and the
    /// RISC-V Assembly template comes last. The result is never empty while Build returns any
    /// template.
    /// </summary>
    public static IReadOnlyList<string> Languages()
        => All().Select(t => t.Language).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>
    /// Returns, as a new list in Build order, every template whose Language equals the argument
    /// ignoring case. ForLanguage("c") gives three templates in the order Console app, OS kernel
    /// (freestanding), AVR firmware (Arduino). ForLanguage("assembly") gives Console app, Console
    /// app (NASM), RISC-V (bare metal). Matching is on the whole string, so "C" does not pick up
    /// "C#". A language no template uses, or a null argument, yields an empty list rather than
    /// throwing, because string.Equals returns false when only one side is null.
    /// </summary>
    public static IReadOnlyList<ProjectTemplate> ForLanguage(string language)
        => All().Where(t => string.Equals(t.Language, language, StringComparison.OrdinalIgnoreCase)).ToList();

    /// <summary>
    /// Flattens the Platforms of that language's templates and drops repeats ignoring case, keeping
    /// first-seen order. For "C" the names Windows, Linux, macOS, x86 (BIOS), ATmega328P come out
    /// unchanged, since none repeats. For "Assembly" the GAS template contributes Windows, Linux
    /// and macOS, and the NASM template's Windows and Linux are dropped as repeats. RISC-V is then
    /// added last, giving four names. An unknown or null language yields an empty list because
    /// ForLanguage does.
    /// </summary>
    public static IReadOnlyList<string> PlatformsFor(string language)
        => ForLanguage(language).SelectMany(t => t.Platforms).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>
    /// Returns the first template, in Build order, whose Language and Kind equal the arguments and
    /// whose Platforms contains the platform, each test ignoring case; it returns null when none
    /// matches. Kind must match in full, so Assembly with "Console app" finds the GAS template and
    /// never "Console app (NASM)". The platform must be one the template lists. Find("Assembly",
    /// "macOS", "Console app (NASM)") is null because that template lists only Windows and Linux.
    /// Find("C#", "Windows", "Web API") is null because that template lists only Web. A null
    /// argument matches nothing and also gives null.
    /// </summary>
    public static ProjectTemplate? Find(string language, string platform, string kind)
        => All().FirstOrDefault(t =>
            string.Equals(t.Language, language, StringComparison.OrdinalIgnoreCase) &&
            t.Platforms.Contains(platform, StringComparer.OrdinalIgnoreCase) &&
            string.Equals(t.Kind, kind, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Builds the catalogue purely from object initializers, with no input and no side effects, and
    /// is the only source of templates for every public method. Each template's Files maps a
    /// relative path to the full text of that file; the path may include a forward-slash folder,
    /// such as src/main.rs or Properties/launchSettings.json. In every template BuildFile names one
    /// of its own Files keys. MarkerFile does the same where it is set, on the kernel, AVR and
    /// RISC-V templates, and those same three also set HasNoRunTarget.
    /// </summary>
    private static IReadOnlyList<ProjectTemplate> Build()
    {
        // The order of entries here is what Languages, ForLanguage and PlatformsFor report, and it
        // decides Find's first match. The dashed section comments group nothing, so the AVR
        // template, whose Language is C, lands among the Assembly ones. Every Language and Kind
        // pair below is distinct even ignoring case, so Find has at most one candidate today. A
        // new template reusing a pair with an overlapping platform would never be returned while
        // the earlier one exists. Each file body is a raw string literal whose lines must all
        // begin with the closing triple quote's exact indentation, which is stripped; otherwise
        // compilation fails.
        return new List<ProjectTemplate>
        {
            // ---- C ---------------------------------------------------------
            new ProjectTemplate
            {
                // Language and Kind together are the key Find matches on. This template's
                // Makefile, like the other Makefiles, keeps a tab after the shared leading spaces
                // on each recipe line. Raw-literal stripping removes only the closing-quote
                // indentation, so that tab survives at the start of the written line; an editor
                // that turns it into spaces changes the generated file. None of the literals
                // carries a $ prefix. Braces and dollar signs such as {args.Length} in the C#
                // template, ${name} in the TypeScript one and $(CC) here therefore reach the
                // written files exactly as typed.
                Language = "C", Kind = "Console app",
                Platforms = new() { "Windows", "Linux", "macOS" },
                Description = "A single-file C program that prints and reads arguments. Compiles and runs with one press.",
                BuildFile = "Makefile",
                Files = new()
                {
                    ["main.c"] = """
                        #include <stdio.h>

                        /* ELI5: The entry point. argv holds the words you typed after the program name, so this
                           program does something visible when you pass an argument on the Run screen. */
                        int main(int argc, char **argv)
                        {
                            printf("Hello from Lorlato.\n");

                            if (argc > 1)
                            {
                                printf("You passed %d argument(s):\n", argc - 1);
                                for (int i = 1; i < argc; i++)
                                {
                                    printf("  %d: %s\n", i, argv[i]);
                                }
                            }
                            else
                            {
                                printf("Try passing an argument on the Run screen.\n");
                            }

                            return 0;
                        }
                        """,
                    ["Makefile"] = """
                        # ELI5: The build file Lorlato detects. `make` with no arguments runs the FIRST target,
                        # which is why "all" is at the top.
                        CC ?= gcc
                        CFLAGS ?= -Wall -Wextra -g -O0

                        all: main

                        main: main.c
                        # ELI5: A real tab here, not spaces. Make requires it, and a space-indented recipe is
                        # the single most common reason a Makefile does not work.
                        	$(CC) $(CFLAGS) -o $@ $<

                        clean:
                        	rm -f main main.exe
                        """,
                    ["README.md"] = """
                        # New C project

                        A console program written in C.

                        - **Build:** press Build in the Run panel, or run `make`.
                        - **Run:** press Run. Pass arguments in the Arguments box.
                        - **Debug:** the build uses `-g`, so breakpoints and stepping work.
                        """,
                }
            },
            new ProjectTemplate
            {
                Language = "C", Kind = "OS kernel (freestanding)",
                Platforms = new() { "x86 (BIOS)" },
                Description = "A freestanding kernel that boots under QEMU and prints to the VGA text buffer. No libc, no OS.",
                BuildFile = "Makefile", HasNoRunTarget = true,
                MarkerFile = "kernel.c",
                Prerequisite = "Needs nasm and a 32-bit gcc (mingw-w64 i686). Run it with QEMU, not Run.",
                Files = new()
                {
                    ["kernel.c"] = """
                        /* ELI5: A freestanding kernel - there is no operating system underneath this, so there is no
                           printf, no malloc and no main(). We talk to the hardware directly.

                           VGA text mode gives us a block of memory at 0xB8000 that the video card reads continuously.
                           Each character is two bytes: the letter, then its colour. Writing to that memory is the
                           simplest possible way to prove a kernel is running. */

                        #include <stddef.h>
                        #include <stdint.h>

                        #define VGA_WIDTH  80
                        #define VGA_HEIGHT 25
                        #define VGA_MEMORY ((volatile uint16_t *)0xB8000)

                        static uint16_t vga_entry(char c, uint8_t colour)
                        {
                            return (uint16_t)c | ((uint16_t)colour << 8);
                        }

                        /* ELI5: A minimal string length, because there is no libc to provide one. */
                        static size_t string_length(const char *s)
                        {
                            size_t n = 0;
                            while (s[n] != '\0') n++;
                            return n;
                        }

                        static void clear_screen(uint8_t colour)
                        {
                            for (size_t i = 0; i < VGA_WIDTH * VGA_HEIGHT; i++)
                            {
                                VGA_MEMORY[i] = vga_entry(' ', colour);
                            }
                        }

                        static void write(const char *text, uint8_t colour)
                        {
                            static size_t cursor = 0;
                            for (size_t i = 0; i < string_length(text); i++)
                            {
                                VGA_MEMORY[cursor++] = vga_entry(text[i], colour);
                            }
                        }

                        /* ELI5: The function the bootloader jumps to. It must never return - there is nothing to
                           return to. */
                        void kernel_main(void)
                        {
                            /* 0x0F = white text on black. */
                            clear_screen(0x0F);
                            write("Lorlato OS kernel is running.", 0x0F);

                            /* ELI5: Hang rather than fall off the end. Returning would execute whatever bytes
                               happen to follow this function, which is how a kernel triple-faults. */
                            for (;;) { __asm__ volatile ("hlt"); }
                        }
                        """,
                    ["boot.asm"] = """
                        ; ELI5: The Multiboot header. QEMU (and GRUB) look for this exact magic number in the first
                        ; 8 KB of the file to recognise it as a bootable kernel. Without it, QEMU reports that it
                        ; could not find a bootable device.
                        section .multiboot
                        align 4
                        dd 0x1BADB002            ; magic
                        dd 0x00                  ; flags
                        dd -(0x1BADB002 + 0x00)  ; checksum - must make the three values sum to zero

                        ; ELI5: The stack. C code needs one before it can run, and there is none by default in a
                        ; freestanding environment, so we reserve 16 KB of zeroed space.
                        section .bss
                        align 16
                        stack_bottom:
                        resb 16384
                        stack_top:

                        section .text
                        global _start
                        extern kernel_main

                        _start:
                            mov esp, stack_top    ; point the stack pointer at the top of our reserved space
                            push ebx              ; the bootloader leaves useful data here; keep it for later
                            call kernel_main      ; into C
                            cli                   ; if kernel_main ever returns, stop interrupts...
                        .hang:
                            hlt                   ; ...and halt forever rather than run into unknown memory
                            jmp .hang
                        """,
                    ["linker.ld"] = """
                        /* ELI5: Where each section of the program is placed in memory. The 1 MB start is not
                           arbitrary - the first megabyte belongs to the BIOS and is not usable for a kernel. */
                        ENTRY(_start)

                        SECTIONS
                        {
                            . = 1M;

                            .text BLOCK(4K) : ALIGN(4K)
                            {
                                *(.multiboot)
                                *(.text)
                            }

                            .rodata BLOCK(4K) : ALIGN(4K) { *(.rodata) }
                            .data   BLOCK(4K) : ALIGN(4K) { *(.data) }
                            .bss    BLOCK(4K) : ALIGN(4K) { *(COMMON) *(.bss) }
                        }
                        """,
                    ["Makefile"] = """
                        # ELI5: A freestanding build. -ffreestanding means "there is no standard library"; -nostdlib
                        # means do not link one. Without both, gcc links code that expects an operating system.
                        CC      ?= gcc
                        AS      := nasm
                        CFLAGS  := -m32 -std=gnu11 -ffreestanding -O2 -Wall -Wextra -fno-exceptions
                        LDFLAGS := -m32 -T linker.ld -ffreestanding -nostdlib

                        all: myos.bin

                        boot.o: boot.asm
                        	$(AS) -f elf32 $< -o $@

                        kernel.o: kernel.c
                        	$(CC) $(CFLAGS) -c $< -o $@

                        myos.bin: boot.o kernel.o linker.ld
                        	$(CC) $(LDFLAGS) boot.o kernel.o -o $@

                        # ELI5: Run it without installing anything. QEMU ships the bootloader check for you, so a
                        # mistake in the Multiboot header shows up immediately rather than as a blank screen.
                        run: myos.bin
                        	qemu-system-i386 -kernel myos.bin

                        clean:
                        	rm -f *.o *.bin
                        """,
                    ["README.md"] = """
                        # New OS kernel

                        A freestanding 32-bit kernel that boots under QEMU and writes to the VGA text buffer.

                        - **Build:** press Build. Needs `gcc`, `nasm` and `ld`.
                        - **Run:** `make run`, or press Run if QEMU is on your PATH.
                        - **Why it is 32-bit:** the BIOS starts a machine in protected mode at 32 bits. A 64-bit
                          kernel has to set up long mode itself first, which is the next step rather than the start.

                        ## Where to go next

                        1. **Interrupts.** Right now nothing can interrupt the kernel. Set up the IDT and a keyboard
                           handler, and you can type into it.
                        2. **A real terminal.** `write()` always starts at the same place. Track a cursor, scroll, and
                           handle `\\n`.
                        3. **Memory.** Nothing manages the free space yet. A page-frame allocator is the usual next step.
                        """,
                }
            },

            // ---- Assembly --------------------------------------------------
            new ProjectTemplate
            {
                Language = "Assembly", Kind = "Console app", Platforms = new() { "Windows", "Linux", "macOS" },
                Description = "A minimal assembly program built with GAS (through gcc). Full source-level debugging on every platform.",
                BuildFile = "main.s",
                Files = new()
                {
                    ["main.s"] = """
                        # ELI5: GAS assembly, built through gcc rather than called directly. gcc adds the C runtime
                        # and the correct entry point, so the result actually RUNS - plain `as` + `ld` gives an object
                        # with no _start wiring, which is the classic "it builds but does nothing" trap.

                        # The convention: the return value of main goes in the first integer register.
                        #   Windows: ecx      Linux/macOS: eax

                            .text
                            .globl main
                            .globl _main

                        main:
                        _main:
                        # ELI5: One instruction to prove the toolchain works. Change the value and Run again -
                        # the exit code in the status line is this number.
                            movl $42, %eax
                            ret
                        """,
                    ["README.md"] = """
                        # New assembly project

                        - **Build:** press Build. Uses `gcc -g` so the debugger has full DWARF line information.
                        - **Run:** press Run. The status line shows the exit code, which is the value in the return
                          register.
                        - **Debug:** breakpoints land on source lines, and stepping shows the register changing.

                        ## Why GAS and not NASM

                        On Windows, NASM cannot write DWARF debug information - `nasm -f win64 -F dwarf` is rejected
                        outright, and its only option is Microsoft's CodeView format, which GDB reads for symbols but
                        **not** for line numbers. With NASM you get breakpoints at labels and instruction-level
                        stepping, but no gutter breakpoints and no source-line highlighting. GAS has no such limit.
                        """,
                }
            },
            new ProjectTemplate
            {
                Language = "Assembly", Kind = "Console app (NASM)",
                Platforms = new() { "Windows", "Linux" },
                Description = "NASM syntax, built with nasm. On Windows the debugger cannot show source lines - the trade is documented in the README.",
                BuildFile = "main.asm",
                Files = new()
                {
                    ["main.asm"] = """
                        ; ELI5: NASM syntax. This is the assembler most tutorials and existing code use, which is why
                        ; it is offered - but on Windows it cannot produce line-number debug info, so see the README.

                        section .text
                        global main

                        main:
                            mov rax, 42      ; the return value
                            ret
                        """,
                    ["README.md"] = """
                        # New NASM assembly project

                        - **Build:** press Build. Uses `nasm -f win64 -g -F cv8` on Windows, `-f elf64 -F dwarf`
                          elsewhere.
                        - **Run:** press Run. The exit code in the status line is the value in `rax`.

                        ## The Windows caveat, stated plainly

                        `nasm -f win64 -F dwarf` is **rejected** - NASM supports DWARF only for ELF targets. Its one
                        usable format for Windows is CodeView, and GDB reads that for symbols but **not line numbers**:

                        ```
                        (gdb) info line main
                        No line number information available for address 0x140001760 <main>
                        (gdb) break main
                        Breakpoint 1 at 0x140001760        <- the symbol works
                        ```

                        So on Windows you get breakpoints at labels and instruction-level stepping, but no gutter
                        breakpoints and no source-line highlighting. On Linux and macOS, NASM writes DWARF and there is
                        no limitation at all. If you want the full experience on Windows, use the GAS template.
                        """,
                }
            },
            new ProjectTemplate
            {
                Language = "C", Kind = "AVR firmware (Arduino)",
                Platforms = new() { "ATmega328P" },
                Description = "A bare-metal AVR program for an Arduino Uno that blinks the built-in LED. Builds to a .hex you can flash.",
                BuildFile = "Makefile", MarkerFile = "main.c",
                HasNoRunTarget = true,
                Files = new()
                {
                    ["main.c"] = """
                        /* ELI5: A bare-metal AVR program - no Arduino library, no setup()/loop(). We set the
                           hardware registers ourselves, which is what "bare metal" means and is the fastest way to
                           understand what the Arduino framework was doing for you.

                           The built-in LED on an Uno is wired to PB5 (pin 13). */

                        #include <avr/io.h>
                        #include <util/delay.h>

                        int main(void)
                        {
                            /* ELI5: DDRB is the "data direction" register - one bit per pin. Setting bit 5 makes
                               PB5 an OUTPUT. Reading from a pin set as input is how buttons work. */
                            DDRB |= (1 << PB5);

                            for (;;)
                            {
                                /* ELI5: PORTB is the output register. XOR with the bit toggles it, so each pass
                                   flips the LED. */
                                PORTB ^= (1 << PB5);
                                _delay_ms(500);
                            }

                            /* ELI5: Unreachable - the loop above never ends - but a compiler warning about a
                               missing return is noise, so it is here. */
                            return 0;
                        }
                        """,
                    ["Makefile"] = """
                        # ELI5: The AVR build is a pipeline, not one command: compile, link, then convert to the
                        # Intel HEX format the chip's bootloader understands.
                        MCU     ?= atmega328p
                        F_CPU   ?= 16000000UL
                        CC      := avr-gcc
                        OBJCOPY := avr-objcopy
                        CFLAGS  := -mmcu=$(MCU) -DF_CPU=$(F_CPU) -Os -Wall -Wextra

                        all: firmware.hex

                        firmware.elf: main.c
                        	$(CC) $(CFLAGS) -o $@ $<

                        # ELI5: -R .eeprom leaves out the EEPROM segment. The bootloader rejects a hex file that
                        # includes addresses it does not expect.
                        firmware.hex: firmware.elf
                        	$(OBJCOPY) -O ihex -R .eeprom $< $@
                        	avr-size $<

                        # ELI5: Flashing needs the board plugged in and its port. Change -P to yours, and -c to
                        # the programmer you have (arduino for a bootloader, usbasp for a raw chip).
                        flash: firmware.hex
                        	avrdude -c arduino -p $(MCU) -P COM3 -U flash:w:$<

                        clean:
                        	rm -f *.elf *.hex
                        """,
                    ["README.md"] = """
                        # New AVR firmware project

                        Targets an **ATmega328P** (Arduino Uno) at 16 MHz.

                        - **Build:** press Build. Needs `avr-gcc` and `avr-objcopy`.
                        - **Flash:** `make flash` - set the port and programmer first.
                        - **There is no Run.** Firmware for a microcontroller cannot execute on your computer. Lorlato
                          says so rather than offering a button that cannot work; use Flash instead.

                        ## Changing the board

                        Edit `MCU` and `F_CPU` in the Makefile. Common values:

                        | Board | MCU | F_CPU |
                        |---|---|---|
                        | Uno / Nano | `atmega328p` | `16000000UL` |
                        | Mega 2560 | `atmega2560` | `16000000UL` |
                        | ATtiny85 | `attiny85` | `1000000UL` (internal) |

                        ## Changing the programmer

                        `-c arduino` talks to the bootloader over USB. For a bare chip you need hardware: `-c usbasp`
                        or `-c avrisp`. `avrdude -c ?` lists all of them.
                        """,
                }
            },

            // ---- C# ---------------------------------------------------------
            new ProjectTemplate
            {
                Language = "C#", Kind = "Console app",
                Platforms = new() { "Windows", "Linux", "macOS" },
                Description = "A .NET console application. Builds and runs immediately with the .NET SDK.",
                BuildFile = "Program.cs",
                Files = new()
                {
                    ["Program.cs"] = """
                        // ELI5: Top-level statements - no class or Main method needed. The compiler generates the
                        // entry point, which keeps a starting project short enough to read in one go.

                        Console.WriteLine("Hello from Lorlato.");

                        // ELI5: args holds whatever is passed on the Run screen.
                        if (args.Length > 0)
                        {
                            Console.WriteLine($"You passed {args.Length} argument(s):");
                            for (int i = 0; i < args.Length; i++)
                            {
                                Console.WriteLine($"  {i + 1}: {args[i]}");
                            }
                        }
                        else
                        {
                            Console.WriteLine("Try passing an argument on the Run screen.");
                        }

                        return 0;
                        """,
                    ["App.csproj"] = """
                        <Project Sdk="Microsoft.NET.Sdk">

                          <PropertyGroup>
                            <OutputType>Exe</OutputType>
                            <TargetFramework>net10.0</TargetFramework>
                            <!-- ELI5: Warnings as errors. For a new project it is far easier to keep a codebase
                                 clean from the start than to clean it up later. -->
                            <TreatWarningsAsErrors>true</TreatWarningsAsErrors>
                            <Nullable>enable</Nullable>
                            <ImplicitUsings>enable</ImplicitUsings>
                          </PropertyGroup>

                        </Project>
                        """,
                    ["README.md"] = """
                        # New C# console app

                        - **Build:** press Build, or `dotnet build`.
                        - **Run:** press Run, or `dotnet run`. Pass arguments in the Arguments box.
                        - **Debug:** press Debug. `netcoredbg` is used as the adapter.

                        `Nullable` and `TreatWarningsAsErrors` are on. Both are easier to keep than to add later.
                        """,
                }
            },
            new ProjectTemplate
            {
                Language = "C#", Kind = "Web API",
                Platforms = new() { "Web" },
                Description = "A minimal ASP.NET Core Web API with one endpoint. Run it and open the URL.",
                BuildFile = "Program.cs",
                Files = new()
                {
                    ["Program.cs"] = """
                        // ELI5: A minimal Web API. Two lines of setup and one endpoint - enough to see a real
                        // HTTP response, which is a much better starting point than an empty controller.

                        var builder = WebApplication.CreateBuilder(args);
                        var app = builder.Build();

                        app.MapGet("/", () => new
                        {
                            message = "Hello from Lorlato.",
                            time = DateTimeOffset.UtcNow
                        });

                        // ELI5: A parameterised route. Try /greet/yourname once it is running.
                        app.MapGet("/greet/{name}", (string name) => $"Hello, {name}!");

                        app.Run();
                        """,
                    ["App.csproj"] = """
                        <Project Sdk="Microsoft.NET.Sdk.Web">

                          <PropertyGroup>
                            <TargetFramework>net10.0</TargetFramework>
                            <Nullable>enable</Nullable>
                            <ImplicitUsings>enable</ImplicitUsings>
                          </PropertyGroup>

                        </Project>
                        """,
                    ["Properties/launchSettings.json"] = """
                        {
                          "$schema": "https://json.schemastore.org/launchsettings.json",
                          "profiles": {
                            "http": {
                              "commandName": "Project",
                              "applicationUrl": "http://localhost:5080",
                              "environmentVariables": { "ASPNETCORE_ENVIRONMENT": "Development" }
                            }
                          }
                        }
                        """,
                    ["README.md"] = """
                        # New C# Web API

                        - **Build:** press Build.
                        - **Run:** press Run, then open <http://localhost:5080> in a browser.
                        - **Routes:** `/` returns JSON; `/greet/yourname` returns a greeting.

                        The port is fixed in `Properties/launchSettings.json` so the URL is predictable rather than
                        random on each launch.
                        """,
                }
            },

            // ---- Rust -------------------------------------------------------
            new ProjectTemplate
            {
                Language = "Rust", Kind = "Console app",
                Platforms = new() { "Windows", "Linux", "macOS" },
                Description = "A Cargo binary crate. Builds with cargo and debugs with lldb-dap.",
                BuildFile = "Cargo.toml",
                Files = new()
                {
                    ["src/main.rs"] = """
                        // ELI5: A Cargo binary crate. `cargo run` builds and runs in one step, and the arguments
                        // after `--` are passed to the program.
                        fn main() {
                            println!("Hello from Lorlato.");

                            let args: Vec<String> = std::env::args().skip(1).collect();

                            if args.is_empty() {
                                println!("Try passing an argument on the Run screen.");
                            } else {
                                println!("You passed {} argument(s):", args.len());
                                for (i, arg) in args.iter().enumerate() {
                                    println!("  {}: {}", i + 1, arg);
                                }
                            }
                        }
                        """,
                    ["Cargo.toml"] = """
                        [package]
                        name = "new-project"
                        version = "0.1.0"
                        edition = "2021"

                        [dependencies]
                        """,
                    ["README.md"] = """
                        # New Rust project

                        - **Build:** press Build, or `cargo build`.
                        - **Run:** press Run, or `cargo run -- args`.
                        - **Debug:** press Debug. Uses `lldb-dap`.
                        """,
                }
            },

            // ---- Go ---------------------------------------------------------
            new ProjectTemplate
            {
                Language = "Go", Kind = "Console app",
                Platforms = new() { "Windows", "Linux", "macOS" },
                Description = "A Go module with a single main package. Builds with go build.",
                BuildFile = "go.mod",
                Files = new()
                {
                    ["main.go"] = """
                        package main

                        import (
                        	"fmt"
                        	"os"
                        )

                        // ELI5: Every Go program starts at main in package main. os.Args[0] is the program name, so
                        // the real arguments start at index 1.
                        func main() {
                        	fmt.Println("Hello from Lorlato.")

                        	args := os.Args[1:]
                        	if len(args) == 0 {
                        		fmt.Println("Try passing an argument on the Run screen.")
                        		return
                        	}

                        	fmt.Printf("You passed %d argument(s):\n", len(args))
                        	for i, arg := range args {
                        		fmt.Printf("  %d: %s\n", i+1, arg)
                        	}
                        }
                        """,
                    ["go.mod"] = """
                        module newproject

                        go 1.22
                        """,
                    ["README.md"] = """
                        # New Go project

                        - **Build:** press Build, or `go build ./...`.
                        - **Run:** press Run, or `go run . args`.
                        - **Debug:** press Debug. Uses `dlv`.
                        """,
                }
            },

            // ---- Python -----------------------------------------------------
            new ProjectTemplate
            {
                Language = "Python", Kind = "Console app",
                Platforms = new() { "Windows", "Linux", "macOS" },
                Description = "A Python script with an argument parser and a run configuration.",
                BuildFile = "main.py",
                Files = new()
                {
                    ["main.py"] = """
                        #!/usr/bin/env python3
                        '''ELI5: A starting script with an argument parser, because the very first thing most scripts
                        need is to take input from the command line.'''

                        import argparse
                        import sys


                        def parse_args(argv):
                            parser = argparse.ArgumentParser(description="A new Lorlato project.")
                            parser.add_argument("--name", default="world", help="who to greet")
                            parser.add_argument("--verbose", action="store_true", help="print extra detail")
                            return parser.parse_args(argv)


                        def main(argv):
                            args = parse_args(argv)
                            print(f"Hello, {args.name}.")

                            if args.verbose:
                                print(f"(running on Python {sys.version.split()[0]})")

                            return 0


                        if __name__ == "__main__":
                            sys.exit(main(sys.argv[1:]))
                        """,
                    ["README.md"] = """
                        # New Python project

                        - **Build:** nothing to build - Python runs from source. The Build panel will say so.
                        - **Run:** press Run, or `python main.py --name yourname`.
                        - **Debug:** press Debug. Uses `debugpy`.
                        """,
                }
            },

            // ---- TypeScript -------------------------------------------------
            new ProjectTemplate
            {
                Language = "TypeScript", Kind = "Console app",
                Platforms = new() { "Node.js" },
                Description = "A TypeScript CLI with tsconfig and a build script.",
                BuildFile = "package.json",
                Files = new()
                {
                    ["src/index.ts"] = """
                        // ELI5: TypeScript with a plain CLI entry point. The types are the point - `npm run build`
                        // checks them before emitting JavaScript.
                        function greet(name: string): string {
                          return `Hello, ${name}.`;
                        }

                        const args: string[] = process.argv.slice(2);
                        const name: string = args[0] ?? "world";

                        console.log(greet(name));

                        if (args.length === 0) {
                          console.log("Try passing a name on the Run screen.");
                        }
                        """,
                    ["package.json"] = """
                        {
                          "name": "new-project",
                          "version": "0.1.0",
                          "private": true,
                          "type": "module",
                          "scripts": {
                            "build": "tsc",
                            "start": "node dist/index.js"
                          },
                          "devDependencies": {
                            "typescript": "^5.6.0",
                            "@types/node": "^22.0.0"
                          }
                        }
                        """,
                    ["tsconfig.json"] = """
                        {
                          "compilerOptions": {
                            "target": "ES2022",
                            "module": "NodeNext",
                            "moduleResolution": "NodeNext",
                            "outDir": "dist",
                            "rootDir": "src",
                            "strict": true,
                            "esModuleInterop": true,
                            "skipLibCheck": true
                          },
                          "include": ["src/**/*"]
                        }
                        """,
                    ["README.md"] = """
                        # New TypeScript project

                        - **Build:** press Build (runs `npm run build`). Run `npm install` once first.
                        - **Run:** press Run, which executes `dist/index.js` after a build.
                        """,
                }
            },

            // ---- Web --------------------------------------------------------
            new ProjectTemplate
            {
                Language = "Web", Kind = "Static site",
                Platforms = new() { "Browser" },
                Description = "A single HTML page with CSS and JavaScript. No build step - open it and it works.",
                BuildFile = "index.html",
                Files = new()
                {
                    ["index.html"] = """
                        <!DOCTYPE html>
                        <html lang="en">
                        <head>
                          <meta charset="utf-8">
                          <meta name="viewport" content="width=device-width, initial-scale=1">
                          <title>New Lorlato project</title>
                          <link rel="stylesheet" href="styles.css">
                        </head>
                        <body>
                          <main>
                            <h1>Hello from Lorlato.</h1>
                            <p>Edit <code>index.html</code> and reload to see your change.</p>
                            <button id="count-button">Clicked <span id="count">0</span> times</button>
                          </main>
                          <script src="app.js"></script>
                        </body>
                        </html>
                        """,
                    ["styles.css"] = """
                        /* ELI5: A dark-first palette, because that is what the IDE uses and a starting page that
                           fights the editor's colours is jarring. */
                        :root {
                          color-scheme: dark;
                          --bg: #0d1117;
                          --fg: #e6edf3;
                          --accent: #58a6ff;
                          --muted: #8b949e;
                        }

                        * { box-sizing: border-box; }

                        body {
                          margin: 0;
                          min-height: 100vh;
                          display: grid;
                          place-items: center;
                          background: var(--bg);
                          color: var(--fg);
                          font-family: system-ui, -apple-system, "Segoe UI", sans-serif;
                        }

                        main { text-align: center; padding: 2rem; }

                        h1 { color: var(--accent); margin-bottom: 0.5rem; }

                        p { color: var(--muted); }

                        button {
                          margin-top: 1rem;
                          padding: 0.6rem 1.2rem;
                          font-size: 1rem;
                          color: var(--bg);
                          background: var(--accent);
                          border: 0;
                          border-radius: 6px;
                          cursor: pointer;
                        }
                        """,
                    ["app.js"] = """
                        // ELI5: A tiny bit of interactivity, so the page does something visible. A static page with
                        // no JavaScript looks the same whether or not your script tag is wired up correctly.
                        let count = 0;
                        const output = document.getElementById("count");

                        document.getElementById("count-button").addEventListener("click", () => {
                          count += 1;
                          output.textContent = String(count);
                        });
                        """,
                    ["README.md"] = """
                        # New static site

                        No build step. Open `index.html` in a browser, or serve the folder:

                        ```
                        python -m http.server 8000
                        ```

                        then visit <http://localhost:8000>.
                        """,
                }
            },

            // ---- RISC-V -----------------------------------------------------
            new ProjectTemplate
            {
                Language = "Assembly", Kind = "RISC-V (bare metal)",
                Platforms = new() { "RISC-V" },
                Description = "RISC-V assembly for a bare-metal target, with a linker script. Needs the RISC-V toolchain.",
                BuildFile = "start.riscv", MarkerFile = "start.riscv",
                Prerequisite = "Needs riscv64-unknown-elf-gcc, which has no winget package. On Windows, install it in WSL.",
                HasNoRunTarget = true,
                Files = new()
                {
                    ["start.riscv"] = """
                        # ELI5: RISC-V assembly, bare metal. There is no operating system, so there is no exit
                        # syscall - the program ends in an infinite loop, which is what a real firmware image does.

                        # The convention: a0 (x10) holds the first argument and the return value.
                            .section .text
                            .globl _start

                        _start:
                            li a0, 42        # load immediate: a0 = 42
                            li a1, 8
                            add a0, a0, a1   # a0 = 50

                        .hang:
                            j .hang          # spin forever - nothing to return to
                        """,
                    ["linker.ld"] = """
                        /* ELI5: A bare-metal layout. The start address depends on where the image is loaded - 0x80000000
                           is the usual base for a RISC-V system with RAM at that address. Change it to match your
                           board's memory map. */
                        ENTRY(_start)

                        SECTIONS
                        {
                            . = 0x80000000;

                            .text : { *(.text) }
                            .rodata : { *(.rodata) }
                            .data : { *(.data) }
                            .bss : { *(.bss) }
                        }
                        """,
                    ["Makefile"] = """
                        # ELI5: Needs riscv64-unknown-elf-gcc, which has NO Windows package. Install it in WSL, or
                        # from the vendor. Everything else here is ordinary.
                        CROSS   ?= riscv64-unknown-elf-
                        CC      := $(CROSS)gcc
                        OBJCOPY := $(CROSS)objcopy
                        CFLAGS  := -march=rv32im -mabi=ilp32 -nostdlib -nostartfiles

                        all: firmware.elf

                        firmware.elf: start.riscv linker.ld
                        	$(CC) $(CFLAGS) -T linker.ld -x assembler $< -o $@

                        firmware.bin: firmware.elf
                        	$(OBJCOPY) -O binary $< $@

                        # ELI5: Inspect the result without hardware - the disassembly shows the instructions that were
                        # actually emitted, which is how you check the assembler did what you meant.
                        disasm: firmware.elf
                        	$(CROSS)objdump -d $<

                        clean:
                        	rm -f *.elf *.bin
                        """,
                    ["README.md"] = """
                        # New RISC-V bare-metal project

                        **Before you build:** this needs `riscv64-unknown-elf-gcc`. It has **no winget package**, so on
                        Windows install it inside WSL, or use the vendor's toolchain. The Build panel will report the
                        missing program by name rather than failing vaguely.

                        - **Build:** press Build, or `make`.
                        - **Inspect:** `make disasm` shows the instructions that were emitted.
                        - **There is no Run.** A bare-metal RISC-V image cannot execute on your computer. Use QEMU:
                          `qemu-system-riscv32 -nographic -kernel firmware.elf`.
                        """,
                }
            },
        };
    }
}
